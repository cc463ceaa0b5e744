using System;
using UnityEngine;

/// <summary>
/// Modal full-screen page that shows one backdrop image in the shell's dialog node.
/// </summary>
public class FPageBackground : FPageShell
{
    protected FSprite mFullscreenBackground;

    public FPageBackground(String name)
        : base(name, null)
    {
        Modal = true;

        cdm = new FSprite(Name + ".FullscreenBackground", "PregameBackground.png");
        cdm.SetParent(mDialog);
        cdm.DisableRenderLayerSharingRecursive();
    }

    //== FUIPage overrides ==
    public override void LayoutPage()
    {
        base.LayoutPage();

        if (cdm != null)
        {
            // Width is the screen height times the widest allowed aspect ratio, so the image
            // covers the screen on any supported shape.
            cdm.DockInside(mDialog, InnerDock.Center, Futile.Screen.Height * FApp.GetMaxAspectRatio(), Futile.Screen.Height, 0, 0);
        }

        MarkDirtyRecursive();
    }
}
