using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;

using BXPCoreUtil;

/// <summary>
/// Dev tool which exports either a single hero card or all hero cards with an associated
/// ability as a PNG screenshotsheet, taking screenshots with the camera of every frame of the ability,
/// plus a certain number of frames of trailing ability FX.
/// </summary>
public class FAnimationExporter : MonoBehaviour
{
    public Camera UnitCaptureCamera;
    public Camera FXCaptureCamera;
    protected RenderTexture mUnitRenderTexture;
    protected RenderTexture mFXRenderTexture;
    protected Texture2D mUnitCaptureTexture;
    protected Texture2D mFXCaptureTexture;
    protected FVisWorld mVisWorld;

    public enum ExportMode
    {
        None,
        AllHeroCards,
        SingleHeroCard
    }

    /// <summary>
    /// Read by the exporter to choose between all hero cards or the one named by Target.
    /// </summary>
    public static ExportMode Mode { get; set; }
    // Matches a Hero name or ability name,whichever mode you are exporting in.
    public static string Target { get; set; }

    /// <summary>
    /// Capture settings: 25 fps at 2048x2048 with 8x antialiasing, plus 25 trailing frames of FX.
    /// </summary>
    const int cDefaultCaptureFramerate = 25;
    const int cDefaultCaptureWidth = 2048;
    const int cDefaultCaptureHeight = 2048;
    const int cDefaultAntiAliasing = 8;
    const int cDefaultTrailingFrames = 25;

    /// <summary>
    /// Static worker and queue shared across instances; captured frames go into the queue for
    /// saving.
    /// </summary>
    static Thread sScreenshotWorker;
    static Queue sScreenshotsToSave;

    Queue mScreenshotsToCapture;

    bool mScreenshotsPending = false;
    static bool sIsExportRunning = false;

    int mOriginalTargetFramerate;

    int mFXLayerValue;    

    static FAnimationExporter( )
    {
        // Static flag; reset when the type loads so an earlier run does not block a new export.
        sIsExportRunning = false;
    }

    static public void StartExport( )
    {
    }

}
