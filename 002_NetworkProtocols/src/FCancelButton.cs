/*
 * Builds a cancel button from a centre sprite, a frame sprite and a text label, plus an optional
 * glow highlight. Layout scales the sprites from a 256-pixel source size. SetGlow stores the glow
 * flag and calls SyncButtonGlow, which attaches or detaches the highlight, and adding the button
 * to the stage runs that sync again.
 */
using TangoSim;
using TangoMeta;
using UnityEngine;

public class FCancelButton : FUIButton
{
	protected FGameObjectNode mButtonHighlight;
	protected bool mButtonGlowOn;
	protected FSprite mButtonCenter;
	protected FSprite mButtonFrame;
	protected FLabel mButtonText;
	protected Vector2 mSize = Vector2.zero;

	public FCancelButton(string name) : base(name)
    {
		mButtonHighlight = new FGameObjectNode("Prefabs/UI/FXPregamePlayHighlight");

		mButtonCenter = new FSprite(Name + ".ButtonCenter", "ButtonCancelCenter.png");
		mButtonCenter.SetParent(this);

		mButtonFrame = new FSprite(Name + ".ButtonFrame", "ButtonPlayFrame.png");
		mButtonFrame.SetParent(this);

		mButtonText = new FLabel(Name + ".ButtonText", "DefaultStyle", string.Empty, 72, true, true, false);
        mButtonText.Color = FColorNames.Get("UIBody");
		mButtonText.SetParent(this);
	}    

    public void Layout(Vector2 size)
    {
        mSize = size;
		Vector2 sourceSize = new Vector2(256, 256);
		Vector2 scaleCenter = new Vector2(200, 200);
		Vector2 scaleFrame = new Vector2(256, 256);

		// Centre art uses 200 of the 256 source pixels, so for size (300, 100) the centre becomes
		// ceil(300*200/256)=235 by ceil(100*200/256)=79, while the frame keeps the full 300 by
		// 100.
		Vector2 resizeCenter = new Vector2(Mathf.CeilToInt(mSize.x * scaleCenter.x / sourceSize.x), Mathf.CeilToInt(mSize.y * scaleCenter.y / sourceSize.y));
		Vector2 resizeFrame = new Vector2(Mathf.CeilToInt(mSize.x * scaleFrame.x / sourceSize.x), Mathf.CeilToInt(mSize.y * scaleFrame.y / sourceSize.y));

        mButtonCenter.DockInside(this, InnerDock.Center, resizeCenter);
		mButtonFrame.DockInside(this, InnerDock.Center, resizeFrame);
        mButtonText.DockInside(this, InnerDock.Center, resizeCenter);
    }

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		SyncButtonGlow();
	}

	public void SetText(string text)
    {
        mButtonText.Text = text;
    }

	protected void SyncButtonGlow()
	{
		if (mButtonGlowOn == false)
			mButtonHighlight.Unparent();
		else
		{
			mButtonHighlight.SetParent(this);
			mButtonHighlight.ExpandToFill(this);

            // The highlight is parented after the other visuals, so these three are raised above
            // it to keep the glow drawn behind them.
            mButtonCenter.MoveToTop();
            mButtonFrame.MoveToTop();
            mButtonText.MoveToTop();
		}
	}

	public void SetGlow(bool on)
	{
		mButtonGlowOn = on;
		SyncButtonGlow();
	}
}
