
/*
 * A UI play button built from a center sprite, a text label and an optional highlight effect.
 * Layout docks sprite and label to a given size; SetGlow stores the glow flag, and SyncButtonGlow
 * attaches or detaches the highlight, again whenever the button is added to the stage.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPlayButton : FUIButton
{
    protected FGameObjectNode mButtonHighlight;
    protected bool mButtonGlowOn;
    protected FSprite mButtonCenter;
    protected FLabel mButtonText;
    protected Vector2 mSize = Vector2.zero;

    /// <summary>
    /// subtle selects the softer highlight prefab; the highlight is created here but parented only
    /// while glow is on.
    /// </summary>
    public FPlayButton(string name, bool subtle) : base(name)
    {
        if(subtle == true)
        {
            mButtonHighlight = new FGameObjectNode("Prefabs/UI/FXPregamePlayHighlightSubtle");
        }
        else
        {
            mButtonHighlight = new FGameObjectNode("Prefabs/UI/FXPregamePlayHighlight");
        }

        mButtonCenter = new FSprite(Name + ".ButtonCenter", "ButtonPlayCenter.png");
        mButtonCenter.SetParent(this);

        mButtonText = new FLabel(Name + ".ButtonText", "DefaultStyleStroke", string.Empty, 72, true, true);
        mButtonText.Color = FColorNames.Get("PlayButton");
        mButtonText.SetParent(this);
    }

    public Vector2 Size { get { return mSize; } }
    public FLabel ButtonText { get { return mButtonText; } }

    public void Layout(Vector2 size)
    {
        mSize = size;

        mButtonCenter.DockInside(this, InnerDock.Center, mSize);
        // The label gets 70% of the button size.
        mButtonText.DockInside(this, InnerDock.Center, mSize * 0.7f, 0.0f, -5.0f);
    }

    public void SetCenterSprite(string spritename)
    {
        mButtonCenter.SetSprite(spritename);
    }

    /// <summary>
    /// Re-syncing here makes a glow set before the button was on stage take effect.
    /// </summary>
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
        if(!mButtonGlowOn)
        {
            mButtonHighlight.Unparent();
        }
        else
        {
            mButtonHighlight.SetParent(this);                                                              
            mButtonHighlight.DockInside(this, InnerDock.Center, 1.2f, 1.2f);
            // Center and label are moved above the newly parented highlight so it stays behind
            // them.
            mButtonCenter.MoveToTop();
            mButtonText.MoveToTop();
        }
    }

    public void SetGlow(bool on)
    {
        mButtonGlowOn = on;
        SyncButtonGlow();
    }
}
