// Stand-in for the Futile 2D renderer's stage, renderer, screen and render layers: it keeps the node tree and the screen geometry; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FStage : FContainer
{
	public static bool DoFullDepthUpdate = false;
	public static bool HackMouseHoverDisable = false;
	public static bool HackBuffStatusOptDisable = false;
	public static bool HackVisUnitOptDisable = false;

	int mNextDepth;

	public FStage(string name) : base(name)
	{
		mStage = this;
		Renderer = new FRenderer(this);
		Index = -1;
	}

	public int Index { get; set; }
	public FRenderer Renderer { get; private set; }
	public FNode SepiaUnderNode { get; set; }

	internal int NextDepth()
	{
		return mNextDepth++;
	}

	public void HandleAddedToFutile()
	{
		HandleAddedToStage();
	}

	public void HandleRemovedFromFutile()
	{
		HandleRemovedFromStage();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		mStage = this;
	}

	public void HandleUpdateTextures()
	{
	}

	public bool ShouldSortByZ { get; private set; }

	public void SetShouldSortByZ(bool shouldSortByZ)
	{
		ShouldSortByZ = shouldSortByZ;
	}

	// adds the node just below another child (or on top when that one is not a child)
	public void AddChildBefore(FNode node, FNode before)
	{
		int index = mChildren.IndexOf(before);
		AddChildAtIndex(node, index < 0 ? mChildren.Count : index);
	}

	public FNode GetSepiaUnderNode()
	{
		return SepiaUnderNode != null && SepiaUnderNode.IsOnStage ? SepiaUnderNode : null;
	}

	public override void Redraw(bool shouldForceDirty, bool shouldUpdateDepth, bool depthChangeNeeded)
	{
		mNextDepth = 0;
		Redraw(shouldForceDirty, shouldUpdateDepth || depthChangeNeeded);
	}

	public void LateUpdate()
	{
	}
}

public class FRenderer
{
	public static int VirtualBatchIndex;

	// draw statistics: nothing is drawn, so there are none to clear
	public static void ClearStats()
	{
	}

	readonly List<FRenderLayer> mLayers = new List<FRenderLayer>();

	public FRenderer(FStage stage)
	{
		Stage = stage;
	}

	public FStage Stage { get; private set; }

	public void CloseCurrentLayer()
	{
	}

	public void CleanUnRenderedLayers()
	{
	}

	public void UnlinkAtlases(List<FAtlas> atlases)
	{
	}

	public void DestroyOldLayers()
	{
		mLayers.Clear();
	}
}

public class FRenderLayer
{
	public int depth;
	public int NumDepthsUsed = 1;
	public int VirtualCloseFrame;
	public int LastFrameRendered;
	public bool SortingDirty;
	public int BatchIndex;

	int mCameraLayer = Futile.cInactiveCameraLayer;
	bool mIsActive;

	public int CameraLayer { get { return mCameraLayer; } }

	public void SetCameraLayer(int layer)
	{
		mCameraLayer = layer;
	}

	public bool IsActive()
	{
		return mIsActive;
	}

	public void AddToWorld()
	{
		mIsActive = true;
	}

	public void RemoveFromWorld()
	{
		mIsActive = false;
	}

	public void UpdateLayerMeshIfNeeded()
	{
	}

	public void UpdateTextureIfNeeded()
	{
	}
}

public class FRenderLayerGameObjects : FRenderLayer
{
}

public class FScreen
{
	readonly FutileParams mParams;
	readonly List<Action> mResizeHandlers = new List<Action>();
	int mPixelWidth;
	int mPixelHeight;

	public FScreen(FutileParams futileParams)
	{
		mParams = futileParams;
		mPixelWidth = UnityEngine.Screen.width;
		mPixelHeight = UnityEngine.Screen.height;
		ApplyResolution();
	}

	public int PixelWidth { get { return mPixelWidth; } }
	public int PixelHeight { get { return mPixelHeight; } }
	public float Width { get { return mPixelWidth * Futile.DisplayScaleInverse; } }
	public float Height { get { return mPixelHeight * Futile.DisplayScaleInverse; } }
	public float HalfWidth { get { return Width / 2f; } }
	public float HalfHeight { get { return Height / 2f; } }
	public Vector2 Size { get { return new Vector2(Width, Height); } }
	public float OriginX { get { return mParams.Origin.x; } }
	public float OriginY { get { return mParams.Origin.y; } }

	public bool IsLandscape { get { return mPixelWidth >= mPixelHeight; } }
	public bool IsPortrait { get { return !IsLandscape; } }

	// the long side over the short one; wider than 16:10 counts as wide screen
	public float WidescreenRatio { get { return (float)Math.Max(mPixelWidth, mPixelHeight) / Math.Max(1, Math.Min(mPixelWidth, mPixelHeight)); } }
	public bool IsWidescreen { get { return WidescreenRatio > 1.6f; } }

	public ScreenOrientation CurrentOrientation { get { return GetScreenOrientationFromDevice(false); } }

	// a desktop screen has no sensor: its orientation follows its shape
	public ScreenOrientation GetScreenOrientationFromDevice(bool allowUnknown)
	{
		return IsLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
	}

	// a point in stage space that lies on the screen
	public bool WithinScreen(float x, float y, float margin = 0f)
	{
		return x >= -OriginX * Width - margin && x <= (1f - OriginX) * Width + margin && y >= -OriginY * Height - margin && y <= (1f - OriginY) * Height + margin;
	}

	// picks the resolution level for the longer screen side and sets the display scales from it
	void ApplyResolution()
	{
		float length = Math.Max(mPixelWidth, mPixelHeight);
		FResolutionLevel level = mParams.ResLevels.Count > 0 ? mParams.GetResolutionLevel(length) : null;
		Futile.DisplayScale = level != null ? level.DisplayScale : 1f;
		Futile.DisplayScaleInverse = 1f / Futile.DisplayScale;
		Futile.ResourceScale = level != null ? level.ResourceScale : 1f;
		Futile.ResourceScaleInverse = 1f / Futile.ResourceScale;
		Futile.ResourceSuffix = level != null ? level.ResourceSuffix : string.Empty;
	}

	public void Update()
	{
		if (mPixelWidth != UnityEngine.Screen.width || mPixelHeight != UnityEngine.Screen.height)
		{
			mPixelWidth = UnityEngine.Screen.width;
			mPixelHeight = UnityEngine.Screen.height;
			ApplyResolution();
			foreach (Action handler in mResizeHandlers.ToArray())
			{
				handler();
			}
		}
	}

	public void AddSignalResize(Action handler)
	{
		mResizeHandlers.Remove(handler);
		mResizeHandlers.Add(handler);
	}

	public void RemoveSignalResize(Action handler)
	{
		mResizeHandlers.Remove(handler);
	}
}

// the engine-side behaviour that sets a camera's scissor rect; nothing is drawn
public class FScissorRect : MonoBehaviour
{
	public Rect scissorRect = new Rect(0f, 0f, 1f, 1f);
}
