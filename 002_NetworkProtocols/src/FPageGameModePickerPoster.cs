/*
 * Builds a single tappable poster for one game mode. The poster shows a background chosen by mode,
 * an icon, a localized title and a wrapped description. A full-size collider drives a press
 * animation that scales down to 0.9 and back. On release it plays a button sound and raises
 * mOnRelease with the poster's mode. Layout must be called with the poster size before the
 * children are positioned.
 */
using UnityEngine;

public class FPageGameModePickerPoster : FNode
{
    protected FUICollider mCollider;
    protected FSprite mBackground;
    protected FSprite mIcon;
    protected FLabel mTitle;
    protected FLabel mDesc;
    /// <summary>
    /// Starts as None and is overwritten in the constructor with the mode this poster stands for.
    /// </summary>
    protected FPageBlade.Modes mGameMode = FPageBlade.Modes.None;

    protected Vector2 mSize = Vector2.zero;

    public FPageGameModePickerPoster(string name, FPageBlade.Modes gameMode, System.Action<FPageBlade.Modes> onRelease)
    {
        mGameMode = gameMode;
        Name = name + ".Poster." + gameMode;
        // Removing the handler before adding it leaves exactly one subscription of that delegate
        // on the event.
        mOnRelease -= onRelease;
        mOnRelease += onRelease;

        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);
        mCollider.AddSignalCancel(HandleCancel);
        mCollider.AddSignalPress(HandlePress);
        mCollider.AddSignalRelease(HandleRelease);
        // The collider fills this node, so a touch anywhere on the poster counts as a press.
        mCollider.ExpandToFill(this);

        // Used for any mode other than Solo and Multiplayer.
        string backgroundName = "BlackSquare.png";

        switch (gameMode)
        {
            case FPageBlade.Modes.Solo: backgroundName = "PosterFTUE.png"; break;
            case FPageBlade.Modes.Multiplayer: backgroundName = "PosterCouncilCampaign.png"; break;
        }

        mBackground = new FSprite(Name + ".Background", backgroundName);
        mBackground.Color = Color.grey;
        mBackground.SetParent(this);

        // The icon sprite name is built from the enum's name, so Solo looks up
        // "SpindleButtonSolo.png".
        mIcon = new FSprite(Name + ".Poster.Icon", string.Format("SpindleButton{0}.png", gameMode));
        mIcon.SetParent(this);

        // Localization keys are also built from the mode name, for example
        // "FlowProgress.GameModePicker.Solo" and the same key with ".Details".
        mTitle = new FLabel(Name + ".Title", "DefaultStyle", FLoc.GetString("FlowProgress.GameModePicker." + gameMode), 72.0f);
        mTitle.Color = FColorNames.Get("UITitle");
        mTitle.Justify(FNode.Sides.Right, FNode.Sides.Top);
        mTitle.SetParent(this);

        mDesc = new FLabel(Name + ".Desc", "DefaultStyleLight", FLoc.GetString("FlowProgress.GameModePicker." + gameMode + ".Details"), 36.0f);
        mDesc.Justify(FNode.Sides.Right, FNode.Sides.Bottom);
        mDesc.Wrap = true;
        mDesc.SetParent(this);

        // Clipping keeps children, such as the long wrapped description, inside the poster's
        // extents.
        ClipToExtents = true;
    }

    protected event System.Action<FPageBlade.Modes> mOnRelease;

    protected void HandlePress(FUICollider collider, FTouch touch)
    {
        // Shrinks the poster while it is held, as press feedback; cancel and release both restore
        // the scale to 1.
        Scale = 0.9f;
    }

    protected void HandleCancel(FUICollider collider, FTouch touch)
    {
        Scale = 1.0f;
    }

    protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        Scale = 1.0f;

        // A cancelled touch only restores the scale, while a release also selects the poster.
        Select();
    }

    protected void Select()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mOnRelease != null)
            mOnRelease(mGameMode);
    }

    public void Layout(Vector2 size)
    {
        // The size is kept in mSize; the children below are docked against it.
        mSize = size;

        mBackground.DockInside(this, InnerDock.Top, mSize.x, mSize.y);

        mIcon.DockInside(this, InnerDock.Top, new Vector2(176.0f, 143.0f), 0.0f, -32.0f);
        // The title sits just above the icon and is 40 units narrower than the poster, leaving 20
        // units on each side.
        mTitle.DockOutside(mIcon, OuterDock.Top, mSize.x - 40.0f, 72.0f);

        // With an 800-tall poster, the description box is 544 units high (800 - 256) and 460 wide
        // for a 500-wide poster, lifted 32 units off the bottom edge.
        mDesc.DockInside(this, InnerDock.Bottom, mSize.x - 40.0f, mSize.y - 256.0f, 0.0f, 32.0f);
    }
}
