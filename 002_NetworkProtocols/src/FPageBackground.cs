/*
 * Full-screen modal page showing one background image, sized in layout to span the widest
 * supported screen at the current screen height.
 */
using System;
using UnityEngine;

public class FPageBackground : FPageShell
{
    protected FSprite mFullscreenBackground;

    public FPageBackground(String name)
        : base(name, null)
    {
        Modal = true;

        mBackgroundSprite = new FSprite(Name + ".FullscreenBackground", "PregameBackground.png");
        mBackgroundSprite.SetParent(mDialog);
        mBackgroundSprite.DisableRenderLayerSharingRecursive();
    }

    //== FUIPage overrides ==
    public override void LayoutPage()
    {
        base.LayoutPage();

        if (mBackgroundSprite != null)
        {
            // With a screen height of 1080 and a maximum aspect ratio of 2, the sprite is 2160 by
            // 1080, centered in the dialog.
            mBackgroundSprite.DockInside(mDialog, InnerDock.Center, Futile.Screen.Height * FApp.GetMaxAspectRatio(), Futile.Screen.Height, 0, 0);
        }

        MarkDirtyRecursive();
    }
}
