using UnityEngine;
using System;
using System.Collections.Generic;


public class FResolutionLevel
{
	public float MaxLength; //what is the max display length of this resolution. so nexus is 800 - your level says only use this when the length is x or more
	public float DisplayScale; //how much of the screen to cover
	public float ResourceScale; //how much to scale up the sprites
	public string ResourceSuffix; //what do we affix to the xml and png files to load this version of the sprites?
}

//this class contains the settings for setting up Futile - changing these should let you configure how it behaves
//these are shared between iOS and Android
public class FutileParams
{
	//here are all of the parameters which are exposed to the outside
	
	//the design for orientation support
	public ScreenOrientation SingleOrientation;
	
	public bool SupportsLandscapeLeft;
	public bool SupportsLandscapeRight;
	public bool SupportsPortrait;
	public bool SupportsPortraitUpsideDown;
	/// <summary>
	/// The constructor always overwrites this initializer.
	/// </summary>
	public readonly ScreenOrientation DefaultSupportedOrientation = ScreenOrientation.LandscapeRight;
	
	//this whole thing is a little hacky, don't change these numbers, 
	//we're just out to solve the individual needs of each resolution
	public List<FResolutionLevel> ResLevels = new List<FResolutionLevel>(); //an ordered list of the different resolutions we can use
		
	public int StartingQuadsPerLayer = 10; //each layer has its own array of quads
	public int QuadsPerLayerExpansion = 10; //if it needs more, it expands by this much
	public int MaxEmptyQuadsPerLayer = 60; //if it has unused leftover quads, more than this number, after popuating, it will shrink its number of unused quads to this
	
	public Vector2 Origin = new Vector2(0.5f,0.5f); //what part of the screen is the spot at (0,0) in Futile's coordinate system?	
	
	public int TargetFrameRate = 60;
	
	public Color BackgroundColor = Color.black; //what color to clear the screen to, mostly useful if you're letter boxing this thing in a narrower aspect ratio that's not black
	
	public bool ShouldLerpToNearestResolutionLevel = true; //set this value to true to stop scaling issues that might arise when the switching between different resource levels

	//set up the constructor to take in parameters
	public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown, ScreenOrientation defaultSupportedOrientation)
	{
		this.SupportsLandscapeLeft = supportsLandscapeLeft;
		this.SupportsLandscapeRight = supportsLandscapeRight;
		this.SupportsPortrait = supportsPortrait;
		this.SupportsPortraitUpsideDown = supportsPortraitUpsideDown;
		this.DefaultSupportedOrientation = defaultSupportedOrientation;
	}
	
	//in ascending order, how do we upres things?
	public FResolutionLevel AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		return AddResolutionLevel(ResLevels, maxLength, displayScale, resourceScale, resourceSuffix);
	}
	
	/// <summary>
	/// Keeps the list ascending by MaxLength. A new level goes before the first strictly larger
	/// one, so equal values land after existing ones.
	/// </summary>
	public FResolutionLevel AddResolutionLevel(List<FResolutionLevel> levels, float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		FResolutionLevel level = new FResolutionLevel();
		level.MaxLength = maxLength;
		level.DisplayScale = displayScale;
		level.ResourceScale = resourceScale;
		level.ResourceSuffix = resourceSuffix;
	
		bool hasInsertedLevel = false;
		for(int i = 0; i < levels.Count; i++)
		{
			if(level.MaxLength < levels[i].MaxLength) 
			{
				levels.Insert(i, level);
				hasInsertedLevel = true;
				break;
			}
		}
		
		if(!hasInsertedLevel) 
			levels.Add(level);
		
		return level;
	}
	
	// find the first level to support the result
	public FResolutionLevel GetResolutionLevel(float length)
	{
		return GetResolutionLevel(ResLevels, length);
	}
	
	/// <summary>
	/// Returns the first level with MaxLength &gt;= length. With levels 480, 1024 and 2048, length
	/// 800 gives 1024 and length 3000 falls through to 2048.
	/// </summary>
	public FResolutionLevel GetResolutionLevel(List<FResolutionLevel> levels, float length)
	{
		// find the first level to support the result
		foreach(FResolutionLevel level in levels)
		{
			if(length <= level.MaxLength)
			{
				return level;
			}
		}
		
		// if no results found then return the last resolution level in the list (it must support higher values)
		return levels.GetLastObject();
	}
}

public partial class Futile : MonoBehaviour 
{
	/// <summary>
	/// Static services that Init creates; anything that reads them before Init runs sees null.
	/// </summary>
	public static FScreen Screen;
	public static FAtlasManager AtlasManager;
	public static FTouchManager TouchManager;
	public static FSpriteAnimManager SpriteAnimManager;
	
	public static float DisplayScale;
	public static float DisplayScaleInverse;
	public static float ResourceScale;
	public static float ResourceScaleInverse;	
	public static string ResourceSuffix;
	
	public static bool OnSmallScreen;
	
	internal static int StartingQuadsPerLayer;
    internal static int QuadsPerLayerExpansion;
    internal static int MaxEmptyQuadsPerLayer;
	
	/// <summary>
	/// The main camera culls only layer 30. Render layers sit on 31 and move to 30 only around a
	/// mCamera.Render call, so a layer is drawn only in the camera pass it was queued for.
	/// </summary>
	public const int cActiveCameraLayer = 30;
	public const int cInactiveCameraLayer = 31;
	
	public static Futile Instance = null;
	
	protected FutileParams mFutileParams;
	     
	protected float mGOZValue;
	
	public System.Action<System.Action<bool,string>,FKeyboardOptions,string,string> OpenAppKeyboard;
		
	protected static List<FStage> mStages = new List<FStage>();
    protected static bool mDepthChangeNeeded = false;
	
	protected static bool mFirstCameraGotten = false;
	protected static List<FRenderLayer> mCurrentCameraRenderLayers = new List<FRenderLayer>();
	protected static Camera mCamera;
	protected static Camera mHelperCamera;
	protected static FStage mCurrentRenderStage;
	protected static bool mCameraClearColor = true;
	protected static List<Rect> mClippingStack = new List<Rect>();
	protected static bool mJustClearedClipStack = false;
	protected static bool mJustPoppedClipStack = false;
	
	protected static List<FNode> mFocusStack = new List<FNode>();
	
	public static FStage HackTempororyLastStage = null;
	
	protected FFastList<Action> mSignalUpdateList = new FFastList<Action>();
	protected FFastList<Action> mSignalLateUpdateList = new FFastList<Action>();
	protected FFastList<Action<string>> mSignalKeyInputList = new FFastList<Action<string>>();

	protected event System.Action mSignalUpdate; 
	protected event System.Action mSignalLateUpdate; 
	protected event System.Action<string> mSignalKeyInput; 
	
	protected static HashSet<FUISepiaCameraHelper> mSepiaCameraHelpers = new HashSet<FUISepiaCameraHelper>();
	protected static FNode mSepiaUnderNode = null;
	protected static float mCurrentSepiaFactor = 0.0f;

	public static bool mIsForceRendering = false;
	public static bool mIsFutileRenderingOuter = false;
	public static bool mIsFutileRenderingDraw = false;

	public static bool IsInAGame = false;
	private static int mCollectCount = 0;
	private static float mNextCollectTime = 0;

	public static int RenderCounter = 0;
	private int LastDFGlobalCounter = 0;

	public static bool AppInLowMemoryMode = false;
	
	//Use List<Action> vs. event Action for Update and LateUpdate - They should have the same performance (works with IL2CPP)
	public static bool UseSignalLists = true;
	
	/// <summary>
	/// The setter clamps the value to at least the near plane plus 100 (-50 with the -150 near
	/// plane). It reads mCamera, so it throws if used before Init creates the camera.
	/// </summary>
	public float GOZValue
	{
		get { return mGOZValue; }
		set 
		{
			mGOZValue = value;
			float nearClip = mCamera.nearClipPlane + 100;
			if(mGOZValue < nearClip)
			{
				mGOZValue = nearClip;
			}
		}
	}

	
	public static List<FStage> Stages
	{
		get	{ return mStages; }
	}
	
	/// <summary>
	/// The component stays disabled until Init, so Update and OnGUI never run before Screen and
	/// TouchManager exist. The Go defaults set here apply to every tween in the app.
	/// </summary>
	protected void Awake()
	{
		Instance = this;
		this.enabled = false;
		
        gameObject.name = "Futile";

        // Override default values once before game starts
        Go.defaultEaseType = GoEaseType.Linear;
        Go.duplicatePropertyRule = GoDuplicatePropertyRuleType.RemoveRunningProperty;
    }
	
	//This should only be called once by the variant of Futile you are using (ie. FutileStandard)
	//The parameters should be defined by the individual app
	public void Init(FutileParams futileParams)
	{	       
        this.enabled = true;
        this.mFutileParams = futileParams;

		// Set fTrueDepthSlop variables
		StartingQuadsPerLayer = this.mFutileParams.StartingQuadsPerLayer;
		QuadsPerLayerExpansion = this.mFutileParams.QuadsPerLayerExpansion;
		MaxEmptyQuadsPerLayer = this.mFutileParams.MaxEmptyQuadsPerLayer;
		
		// Screen must exist before the camera setup below, which reads its pixel size.
		Screen = new FScreen(this.mFutileParams);
		
		GameObject camerasContainer = new GameObject("zzzzCameras");
		camerasContainer.transform.parent = this.gameObject.transform;
		
		GameObject activeCameraObject = new GameObject();
		activeCameraObject.transform.parent = camerasContainer.transform;
		activeCameraObject.layer = this.gameObject.layer;
		int cameraDepth = 90;
		
		mCamera = activeCameraObject.AddComponent<Camera>();
		mCamera.name = "Camera" + 0;
		mCamera.clearFlags = CameraClearFlags.Depth; 
		// A negative near plane lets the orthographic camera, sitting at z -10, still draw
		// geometry placed behind it.
		mCamera.nearClipPlane = -150;
		mCamera.farClipPlane = 5000;
		mCamera.depth = cameraDepth;
		mCamera.rect = new Rect(0, 0, 1, 1);
		mCamera.backgroundColor = this.mFutileParams.BackgroundColor;
		mCamera.cullingMask = (1 << cActiveCameraLayer);
		mCamera.allowHDR = false;
		mCamera.allowMSAA = false;
		mCamera.orthographic = true;
		// Half the screen height in display units; for example, 1080 pixels with
		// DisplayScaleInverse 1 gives 540.
		mCamera.orthographicSize = (Screen.PixelHeight/2.0f) * DisplayScaleInverse;
		
		// The helper camera culls no layers, so it draws nothing itself. It stays active when the
		// main camera object is deactivated below, and it hosts FutileRender and the
		// AudioListener.
		GameObject cameraInvisibleHelperObject = activeCameraObject.Clone(Vector3.zero);
		cameraInvisibleHelperObject.name = "FutileHelperCam";
		cameraInvisibleHelperObject.AddComponent<FutileRender>();
		
		cameraInvisibleHelperObject.transform.parent = camerasContainer.transform;
		
		mHelperCamera = cameraInvisibleHelperObject.GetComponent<Camera>();
		mHelperCamera.cullingMask = 0;
		mHelperCamera.rect = new Rect(0.0001f,0,1,1);
		
		//we do it like this until it doesn't cause errors in iOS...
		EnableCameraClearing(true);
		
		cameraInvisibleHelperObject.AddComponent<AudioListener>();
		
		//Add depth control to whichever camera(s) we're using
		activeCameraObject.AddComponent<FScissorRect>();
		
		//Turn them off until we want to know we're rendering
		activeCameraObject.SetActive(false);
		
		UpdateCameraPosition();
		
		//Ensure TouchManager is created
		TouchManager = new FTouchManager();
		
		AtlasManager = new FAtlasManager();
		
		SpriteAnimManager = new FSpriteAnimManager();

		Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
	}
	
	/// <summary>
	/// A stage already in the list is moved to the end so it draws last. If it is already last,
	/// nothing changes. HandleAddedToFutile runs only for stages that are new to the list.
	/// </summary>
	public static void AddStage(FStage stageToAdd)
	{
		int stageIndex = mStages.IndexOf(stageToAdd);

		if (stageIndex == -1)
		{
			stageToAdd.HandleAddedToFutile();
			mStages.Add(stageToAdd);
			UpdateStageIndices();
		}
		else if (stageIndex != (mStages.Count - 1))
		{
			mStages.RemoveAt(stageIndex);
			mStages.Add(stageToAdd);
			UpdateStageIndices();
		}
	}
	
	/// <summary>
	/// An index past the end is clamped so the stage is appended. When a stage moves forward, its
	/// removal shifts the target down by one: [A,B,C] with A moved to 2 becomes [B,A,C].
	/// </summary>
	public static void AddStageAtIndex(FStage stageToAdd, int newIndex)
	{
		int startIndex = mStages.IndexOf(stageToAdd);
		
		if (newIndex > mStages.Count)
		{
			//Protect against out of bounds index
			newIndex = mStages.Count;
		}

		if (startIndex == newIndex)
		{
			//No need to continue, already exists at index
			return;
		}
		else if (startIndex == -1)
		{
			stageToAdd.HandleAddedToFutile();
			mStages.Insert(newIndex, stageToAdd);
		}
		else
		{
			mStages.RemoveAt(startIndex);

			if (startIndex < newIndex)
			{
				mStages.Insert(newIndex - 1, stageToAdd);
			}
			else
			{
				mStages.Insert(newIndex, stageToAdd);
			}
		}
		
        UpdateStageIndices();
    }

	
	public static void RemoveStage(FStage stageToRemove)
	{
		if (stageToRemove == null)
		{
			return;
		}

		stageToRemove.HandleRemovedFromFutile();
		stageToRemove.Index = -1;


		mStages.Remove(stageToRemove);
		UpdateStageIndices();
	}
	
	/// <summary>
	/// Any reordering marks depths dirty, so the next Render redraws every stage with a depth
	/// update.
	/// </summary>
	public static void UpdateStageIndices()
	{
		for (int i = 0, count = mStages.Count; i < count; i++)
		{
			mStages[i].Index = i;
		}
		
		mDepthChangeNeeded = true;
	}
	
	public static int GetStageCount()
	{
		return mStages.Count;
	}
	
	public static FStage GetStageAt(int index)
	{
		return mStages[index];
	}
	
	public static FStage GetStage(string name)
	{
		for (int i = 0; i < mStages.Count; i++)
		{
			if (mStages[i].Name == name)
			{
				return mStages[i];
			}
		}
		
		return null;
	}
	
	public static void HandleUpdateTextures()
	{
		for (int i = 0; i < mStages.Count; i++)
		{
			mStages[i].HandleUpdateTextures();
		}
	}
	
    protected void Update()
    {
		// GC runs first, so a collection due this frame happens before any update work.
		UpdateGCCollect();

		//If you want to track keys
		if(this.mSignalKeyInput != null || this.mSignalKeyInputList.Count > 0 )
		{
			System.Text.StringBuilder keysToSendOut = new System.Text.StringBuilder();
			string keys = Input.inputString;
			
			//Spit out all the keys being pressed, and ignore the weird apple mystery
			//character
			if(keys.Length > 0)
			{
				for(int i = 0; i < keys.Length; i++)
				{
					char c = keys[i];
					
					// Characters in the Unicode Private Use Area (U+E000 to U+F8FF) are dropped.
					if (c >= 0xE000 && c <= 0xF8FF)
					{
					    continue;
					}
					
					keysToSendOut.Append(c);
				}
			}

			//Special keys: Unity doesn't put these into the input string
			//Otherwise it won't send a TAB
			if (Input.GetKeyDown(KeyCode.Tab))
			{
				//If there is a shift modifier
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					keysToSendOut.Append(FUtil.ASCIIVerticalTab);
				}
				//No modifier
				else
				{
					keysToSendOut.Append(FUtil.ASCIIHorizontalTab);
				}
			}
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				keysToSendOut.Append(FUtil.ASCIIEscape);
			}
			
			if(keysToSendOut.Length > 0)
			{
				if(UseSignalLists)
				{
					// The finally block makes sure EndEnumeration runs even if a handler throws.
					try
					{
                        this.mSignalKeyInputList.StartEnumeration();
                        while(this.mSignalKeyInputList.MoveNext())
						{
							Action<string> handler = this.mSignalKeyInputList.GetCurrent();
							if(handler != null)
							{
								handler(keysToSendOut.ToString());
							}
						}
					}
					finally
					{
                        this.mSignalKeyInputList.EndEnumeration();                        
					}
				}
				else if(this.mSignalKeyInput != null)
				{
					this.mSignalKeyInput(keysToSendOut.ToString());
				}
			}
		}
				
		// Screen and touch state are refreshed before the update signals, so handlers see this
		// frame's values.
		Screen.Update();
		TouchManager.Update();
		
		//Pipe cascade to the rest of Futile		
		if(UseSignalLists)
		{
			try
			{
                this.mSignalUpdateList.StartEnumeration();
                while(this.mSignalUpdateList.MoveNext())
				{
					Action handler = this.mSignalUpdateList.GetCurrent();
					
					if(handler != null)
					{
						handler();
					}
				}
			}
			finally
			{
                this.mSignalUpdateList.EndEnumeration();                        
			}
		}
		else if(this.mSignalUpdate != null)
		{
			this.mSignalUpdate();
		}
    }
	
	public void Render()
	{
		RenderCounter++;

		mIsFutileRenderingOuter = true;

		// This is reset every frame: 0.9 of the 5000 far plane gives 4500.
		GOZValue = 0.9f * mCamera.farClipPlane;

		// Find any sepia under nodes in the display stack
		mSepiaUnderNode = null;
		// The search runs from the topmost stage down, so only the highest stage's sepia-under
		// node is used.
		for (int z = mStages.Count - 1; z >= 0; --z)
		{
			mSepiaUnderNode = mStages[z].GetSepiaUnderNode();
			if (null != mSepiaUnderNode)
			{
				break;
			}
		}
		if (null != mSepiaUnderNode)
		{
			// Sepia is on from the start of the draw. StartRedraw turns it off on reaching that
			// node, so only what draws before the node gets sepia.
			Shader.SetGlobalFloat("_SEPIA_GLOBAL", 1.0f);
			foreach (FUISepiaCameraHelper helper in mSepiaCameraHelpers)
			{
				helper.SepiaFactor = 1.0f;
			}
		}
		else
		{
			foreach (FUISepiaCameraHelper helper in mSepiaCameraHelpers)
			{
				helper.SepiaFactor = 0.0f;
			}
		}

		mIsFutileRenderingDraw = true;
		
		mFirstCameraGotten = false;
		
		for (int i = 0; i < mStages.Count; i++)
		{
            // This stage is skipped in the normal order and drawn after all the others, whatever
            // its index.
            if (mStages[i] == HackTempororyLastStage)
            {
                continue;
            }

            //We use this so anything that queries us knows where we are
			mCurrentRenderStage = mStages[i];
            mCurrentRenderStage.Redraw(false, false, mDepthChangeNeeded);
        }

        if (HackTempororyLastStage != null)
        {
            mCurrentRenderStage = HackTempororyLastStage;
            mCurrentRenderStage.Redraw(false, false, mDepthChangeNeeded);
        }


		mIsFutileRenderingDraw = false;
		
		// Renders the layers still queued since the last camera switch.
		RenderPendingCamera();
		
		if (null != mSepiaUnderNode)
		{
			Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
		}
				
		//we're done updating the geometry for this frame!
		mDepthChangeNeeded = false;
		
		//Standard LateUpdate - we need to propagate before HandleRenderFrame, since an update from one node may cascade
		//to other nodes before they actually get their LateUpdate call.  (This is a hack to make LateUpdate - think RemakeMesh - like it is in
		//4.0x)
		for (int i = 0; i < mStages.Count; i++)
		{
			mStages[i].LateUpdate();
		}

		//Propagate LateUpdate to downstream clients..
		//
		//Normally you don't want to do any futile rendering actions here as
		//it will make the next frame render slower, unless it is something
		//that HAS to be done before rendering (ie. queue SpriteAnim's)
		if(UseSignalLists)
		{
			try
			{
                this.mSignalLateUpdateList.StartEnumeration();
                while(this.mSignalLateUpdateList.MoveNext())
				{
					Action handler = this.mSignalLateUpdateList.GetCurrent();
					if(handler != null)
					{
						handler();
					}
				}
			}
			finally
			{
                this.mSignalLateUpdateList.EndEnumeration();                        
			}
		}
		else if(this.mSignalLateUpdate != null)
		{
			this.mSignalLateUpdate();
		}


		// When the counter has moved since the last frame, it is bumped once more and remembered.
		// It does not advance every frame.
		if (LastDFGlobalCounter != FFont.DF_GlobalCounter)
		{
			FFont.DF_GlobalCounter++;
			LastDFGlobalCounter = FFont.DF_GlobalCounter;
		}

        for (int iStage = 0; iStage < mStages.Count; iStage++)
        {
            FStage stage = mStages[iStage];
            stage.Renderer.CleanUnRenderedLayers();
        }


		// Unloaded atlases are unlinked from every stage's renderer before any collection. Under
		// GCFix1 the collection is queued 10 seconds out instead of running now.
		List<FAtlas> unloadedAtlases = AtlasManager.UnloadUnusedAtlases();
		if (unloadedAtlases != null)
		{
			for (int iStage = 0; iStage < mStages.Count; iStage++)
			{
				FStage stage = mStages[iStage];
				stage.Renderer.UnlinkAtlases(unloadedAtlases);
			}

			if(FConfigCore.GCFix1)
			{
				QueueGCCollect(false, 10);
			}
			else
			{
				FUtil.GCCollect();
			}
		}

		mIsFutileRenderingOuter = false;
	}
	
	protected static void RenderPendingCamera()
	{
		// Queued layers move onto the active layer, render in one camera pass, then move back to
		// inactive so a later pass doesn't draw them again. The list is emptied at the end.
		int renderCounter = RenderCounter;

		for (int i = 0; i < mCurrentCameraRenderLayers.Count; i++)
		{
			FRenderLayer shouldStayRenderlayer = mCurrentCameraRenderLayers[i];
			shouldStayRenderlayer.SetCameraLayer( Futile.cActiveCameraLayer );

			if (false == shouldStayRenderlayer.IsActive())
			{
				shouldStayRenderlayer.AddToWorld();
			}

			shouldStayRenderlayer.UpdateLayerMeshIfNeeded();
			shouldStayRenderlayer.LastFrameRendered = renderCounter;
		}
            
        AtlasManager.Flush();
		mCamera.Render();

		// do not render the Camera the next time, if it is not rendered at all.
		for (int i = 0; i < mCurrentCameraRenderLayers.Count; i++)
		{
			mCurrentCameraRenderLayers[i].SetCameraLayer(Futile.cInactiveCameraLayer);
		}

		if(mCurrentCameraRenderLayers.Count > 0)
		{
			FRenderLayer virtualCloseLayer = mCurrentCameraRenderLayers[mCurrentCameraRenderLayers.Count-1];
			virtualCloseLayer.VirtualCloseFrame = RenderCounter;
		}
		
		mCurrentCameraRenderLayers.Clear();
	}
	
	public static void AddCurrentCameraRenderLayer(FRenderLayer layer)
	{
		// This packs depths along the queue. The first layer queued is forced to depth 0.
		// Otherwise, with a previous layer at depth 10 using 3 depths, the new layer goes to 13.
		// It keeps its own depth only if that is already 13 or more, full depth update is off, and
		// root motion doesn't apply. Queuing the same layer twice in a row adds it once and leaves
		// its depth unchanged.
		int last_max_depth = 0;
		int realID = mCurrentCameraRenderLayers.Count;
		
		int currentTotalDepth = layer.depth;
		
		if (realID > 0)
		{
			FRenderLayer oldCurrentRenderLayer = mCurrentCameraRenderLayers[realID-1];
			int currentOldDepth = oldCurrentRenderLayer.depth;
			int currentOldDepthUsed = oldCurrentRenderLayer.NumDepthsUsed;
			
			if (layer != oldCurrentRenderLayer)
			{
				last_max_depth = currentOldDepth + currentOldDepthUsed;
			
			    mCurrentCameraRenderLayers.Add(layer); 
				if (null != oldCurrentRenderLayer)
				{
					oldCurrentRenderLayer.VirtualCloseFrame = RenderCounter;
				}
			}
			else
			{
				last_max_depth = currentOldDepth;
			}
			
			if (currentTotalDepth >= currentOldDepth + currentOldDepthUsed)
			{
				bool rootMotionNeedsUpdate = FNode.RootMotionEnabled && ( (layer is FRenderLayerGameObjects) ? true : false );
				if (false == FStage.DoFullDepthUpdate && false == rootMotionNeedsUpdate)
				{
					last_max_depth = currentTotalDepth;
				}
			}
		}
		else
		{
			mCurrentCameraRenderLayers.Add(layer);
		}
		
		if (currentTotalDepth != last_max_depth)
		{
			layer.depth = last_max_depth;
		}
		
		layer.SortingDirty = false;
		layer.UpdateTextureIfNeeded();

		FRenderer.VirtualBatchIndex = layer.BatchIndex;
	}
	
	public static void RemoveCurrentCameraRenderLayer(FRenderLayer layer)
	{		
		int targetIndex = mCurrentCameraRenderLayers.IndexOf(layer);
		if( targetIndex >= 0 && targetIndex <= mCurrentCameraRenderLayers.Count )
		{
			mCurrentCameraRenderLayers.RemoveAt(targetIndex);
		}
	}
	
	protected void OnApplicationQuit()
	{
	}
	
	protected void OnDestroy()
	{
		if(AtlasManager != null)
		{
			AtlasManager.OnDestroy();
		}
		
		Instance = null;
	}
	
	public void UpdateCameraPosition()
	{
		// With origin 0.5 the camera sits at (0,0) and world 0 is mid-screen. With origin 0 on a
		// 1920x1080 screen at scale 1, it sits at (960,540), putting world 0 at the bottom-left.
		// camZ is used as the y position.
		float camY = Screen.PixelHeight / 2.0f * DisplayScaleInverse;
		float camX = (Screen.OriginX - 0.5f) * -Screen.PixelWidth * DisplayScaleInverse;
		float camZ = (Screen.OriginY - 0.5f) * -Screen.PixelHeight * DisplayScaleInverse;
		
		Vector3 futileCameraPosition = new Vector3(camX, camZ, -10);
		
		mCamera.orthographicSize = camY;
		mCamera.transform.position = futileCameraPosition;
	}
		
	/// <summary>
	/// After a nested clip pops, a NestedClipping node is re-scissored to the parent rect. After
	/// the stack empties, the next node restores the full screen. GetNextCamera renders the pending
	/// layers, so it must run before sepia is switched off.
	/// </summary>
	public static void StartRedraw(FNode node)
	{
		//Do the check bc we might've just got nested...
		if (mJustPoppedClipStack && mClippingStack.Count > 0 && FConfigCore.NestedClippingEnabled)
		{
			Rect parentCropRect;
			
			//Recrop if we hit the end of a nested thing
			if (node.NestedClipping && GetTopClippingRect(out parentCropRect))
			{
			    GetNextCamera
				(
				    parentCropRect.min.x, 
			    	parentCropRect.min.y, 
			    	parentCropRect.max.x, 
			    	parentCropRect.max.y
				);
			}
			
			mJustPoppedClipStack = false;
		}
		
		if (mClippingStack.Count == 0 && mJustClearedClipStack)
		{
			GetNextCamera(0, 0, Screen.Width, Screen.Height);
			mJustClearedClipStack = false;
		}
		else if (node == mSepiaUnderNode)
		{
			GetNextCamera(0, 0, Screen.Width, Screen.Height);
		}

		if (node == mSepiaUnderNode)
		{
			Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
		}
	}

	/// <summary>
	/// This has an effect only during the draw phase of Render.
	/// </summary>
	public static void ForceRenderActiveNodes()
	{
		mIsForceRendering = true;

		if(mIsFutileRenderingDraw)
		{
			RenderPendingCamera();
		}

		mIsForceRendering = false;
	}

	public static string GetRenderStateString()
	{
		return string.Format( "mIsForceRendering:{0} mIsFutileRenderingOuter:{1} mIsFutileRenderingDraw:{2}", mIsForceRendering, mIsFutileRenderingOuter, mIsFutileRenderingDraw );
	}

	/// <summary>
	/// Clip values are in Screen.Width/Height units. The rect stored on the stack holds a size, not
	/// a max.
	/// </summary>
	public static void StartRedraw (FNode node, float clipMinX, float clipMinY, float clipMaxX,float clipMaxY)
	{
		Rect tempR = new Rect(clipMinX, clipMinY, clipMaxX - clipMinX, clipMaxY - clipMinY);
		
		mClippingStack.Add(tempR);
		
		GetNextCamera(clipMinX, clipMinY, clipMaxX, clipMaxY);
		
		if (node == mSepiaUnderNode)
		{
			Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
		}
    }
	
	/// <summary>
	/// The innermost clip rect being drawn; false when nothing is clipped.
	/// </summary>
	public static bool GetTopClippingRect(out Rect rect)
	{
		if (mClippingStack.Count == 0)
		{
			rect = new Rect(0, 0, Screen.Width, Screen.Height);
			return false;
		}
		rect = mClippingStack[mClippingStack.Count - 1];
		return true;
	}
	
	/// <summary>
	/// Popping doesn't switch cameras; the flags let the next StartRedraw do it. Each pop needs a
	/// matching push, since popping an empty stack throws.
	/// </summary>
	public static void StopRedraw(bool popClipStack)
	{
		if (popClipStack)
		{
			mClippingStack.RemoveAt(mClippingStack.Count-1);
		
			if (mClippingStack.Count == 0)
			{
				mJustClearedClipStack = true;
			}
			mJustPoppedClipStack = true;
		}
	}

	/// <summary>
	/// Every call closes the current layer and renders everything pending, so each clip change
	/// costs a camera render. It is only valid while Render has set mCurrentRenderStage.
	/// </summary>
	public static Camera GetNextCamera (float clipMinX, float clipMinY, float clipMaxX, float clipMaxY)
	{
		if (!mFirstCameraGotten)
		{
			mFirstCameraGotten = true;
		}

		//Close out the current layer because we moved to a new camera (this clears out the current layer)
		mCurrentRenderStage.Renderer.CloseCurrentLayer();
		
		RenderPendingCamera();
		
		FScissorRect scissorRect = mCamera.GetComponent<FScissorRect>();
		
		// Converts to 0..1 fractions: min x 0 and max x 960 on width 1920 gives x 0 and width 0.5.
		scissorRect.scissorRect = new Rect(
			clipMinX / Screen.Width, 
			clipMinY / Screen.Height, 
			(clipMaxX - clipMinX) / Screen.Width, 
			(clipMaxY - clipMinY) / Screen.Height);
		
		return mCamera;
	}

	public static void EnableCameraClearing(bool enable)
	{
		//Enabling/Disabling doesn't work in iOS, due to some weirdness
		//regarding iOS's PVR chip and clear commands.
		if (mHelperCamera == null) return;

		enable = false;

		if (enable)
		{
			mHelperCamera.clearFlags = CameraClearFlags.SolidColor;
		}
		else
		{
			mHelperCamera.clearFlags = CameraClearFlags.Depth;
		}
	}
	
	//Convert a touch position (ie. physical pixels) to Futile pixels	
	public static Vector2 GlobalTouchToScreen(FTouch touch)
	{
		return GlobalPosToScreen(touch.Position);
	}
	
	/// <summary>
	/// Scales by DisplayScale, then adds the origin offset. With scale 2 and origin 0.5 on
	/// 1920x1080, (100,0) becomes (1160,540). GetMousePosition applies the inverse.
	/// </summary>
	public static Vector2 GlobalPosToScreen(Vector2 globalPos)
	{
		globalPos *= DisplayScale;
		globalPos.x += (Screen.OriginX * Screen.PixelWidth);
		globalPos.y += (Screen.OriginY * Screen.PixelHeight);
		
		return globalPos;
	}
	
	public static Vector2 GlobalPosToScreen(FTouch touch)
	{
		return GlobalPosToScreen(touch.Position);
	}
	
	public static Vector2 GetMousePosition()
	{
		float displayScale = 1.0f/DisplayScale;

		float originXOffset = -1.0f * (Screen.OriginX * Screen.PixelWidth);
		float originYOffset = -1.0f * (Screen.OriginY * Screen.PixelHeight);

		Vector3 mousePosition = FUtil.mousePosition;

		Vector2 newVector = new Vector2((mousePosition.x + originXOffset) * displayScale, (mousePosition.y + originYOffset) * displayScale);

		return newVector;
	}
	
	// get Unity UI position for a world position
	public static Vector3 WorldPositionToScreen(Camera camera, Vector3 position)
	{
		if (camera == null) 
		{
			return Vector3.zero;
		}

		Vector3 result = camera.WorldToScreenPoint(position);

		result.x -= Futile.Screen.PixelWidth / 2;
		result.y -= Futile.Screen.PixelHeight / 2;

		result *= Futile.DisplayScaleInverse;

		return result;
	}

	// convert Unity UI position to current Screen position (corrent for zoom)
	public static Vector3 UIPositionToScreen(Vector3 position)
	{
		Vector3 result = position;
		
		result *= Futile.DisplayScale;

		result.x += Futile.Screen.PixelWidth / 2;
		result.y += Futile.Screen.PixelHeight / 2;
		result.z = 0;

		return result;
	}
	
	// convert current Screen position (corrent for zoom) to Unity UI position
	public static Vector3 ScreenPositionToUI(Vector3 position)
	{
		Vector3 result = position;

		result.x -= Futile.Screen.PixelWidth / 2;
		result.y -= Futile.Screen.PixelHeight / 2;

		result *= Futile.DisplayScaleInverse;

		return result;
	}

	public static Vector3 FNodePositionToWorldPosition(Camera worldCamera, FNode node, Vector2 nodeSpaceExtraOffset, float worldCameraDistance = 15.0f)
	{
		Vector2 nodeScreenPosition =  node.LocalToGlobal( nodeSpaceExtraOffset );
		return ScreenToWorldPosition (worldCamera, nodeScreenPosition, worldCameraDistance);
	}
	
	// get world position from the screen position (zoom corrected)
	public static Vector3 ScreenToWorldPosition(Camera camera, Vector3 position, float distance)
	{
		if (camera == null)
		{
			return Vector3.zero;
		}
		
		Vector3 result = position;

		result *= Futile.DisplayScale;

		result.x += Futile.Screen.PixelWidth / 2;
		result.y += Futile.Screen.PixelHeight / 2;
		result.z = distance;
		
		result = camera.ScreenToWorldPoint(result);
		
		return result;
	}

	/// <summary>
	/// The top of the stack holds focus. Re-adding the top node does nothing. A buried node moves
	/// to the top, and the old top loses focus before the new one gains it.
	/// </summary>
	public bool AddFocusNode(FNode node)
	{
		if (node == null)
		{
			return false;
		}
		
		if (mFocusStack.Contains(node))
		{
			if (mFocusStack[mFocusStack.Count-1] == node)
			{
				return true;
			}
			else
			{
				mFocusStack.Remove(node);
			}
		}
		
		if (mFocusStack.Count > 0)
		{
			mFocusStack[mFocusStack.Count-1].HandleLoseFocus();	
		}
		
		mFocusStack.Add(node);
		node.HandleGainFocus();
		
		return true;
	}
	
	/// <summary>
	/// Removing the top node passes focus to the one below. A buried node is removed without any
	/// focus callbacks.
	/// </summary>
	public bool RemoveFocusNode(FNode node)
	{
		if (node == null)
		{
			return false;
		}
		
		if (!mFocusStack.Contains(node))
		{
			return false;
		}
		
		if (mFocusStack[mFocusStack.Count-1] == node)
		{
			node.HandleLoseFocus();
			mFocusStack.Remove(node);
			
			if (mFocusStack.Count > 0)
			{
				mFocusStack[mFocusStack.Count-1].HandleGainFocus();
			}	
		}
		else
		{
			//out of order - still remove it
			mFocusStack.Remove(node);
		}
		
		return true;
	}
	
	public static void DumpFutileFocusStack()
	{
		for (int i = 0; i < mFocusStack.Count; i++)
		{
		}
	}
	
	public static void DumpFutileUpdateDelegates()
	{
        Delegate[] invocationList = Instance.mSignalUpdate.GetInvocationList();
		
        foreach(Delegate d in invocationList)
		{
        }
	}
	
	/// <summary>
	/// Removing before adding keeps each delegate subscribed at most once.
	/// </summary>
	public void AddSignalUpdate(Action d)
	{
		//iOS still doesn't allow for duplicate delegates
		if(UseSignalLists)
		{
			this.mSignalUpdateList.AddUnique(d);
		}
		else
		{
			this.mSignalUpdate -= d;
			this.mSignalUpdate += d;
		}
	}
	
	public void RemoveSignalUpdate(Action d)
	{
		if(UseSignalLists)
		{
			this.mSignalUpdateList.Remove(d);
		}
		else
		{	
			this.mSignalUpdate -= d;
		}
	}
	
	public void AddSignalLateUpdate(Action d)
	{
		//iOS still doesn't allow for duplicate delegates
		if(UseSignalLists)
		{
			this.mSignalLateUpdateList.AddUnique(d);
		}
		else
		{
			this.mSignalLateUpdate -= d;
			this.mSignalLateUpdate += d;
		}
	}
	
	public void RemoveSignalLateUpdate(Action d)
	{
		if(UseSignalLists)
		{
			this.mSignalLateUpdateList.Remove(d);
		}
		else
		{
			this.mSignalLateUpdate -= d;
		}
	}
	
	public void AddSignalKeyInput(Action<string> d)
	{
		//iOS still doesn't allow for duplicate delegates
		if(UseSignalLists)
		{
			this.mSignalKeyInputList.AddUnique(d);
		}
		else
		{
			this.mSignalKeyInput -= d;
			this.mSignalKeyInput += d;
		}
	}
	
	public void RemoveSignalKeyInput(Action<string> d)
	{
		if(UseSignalLists)
		{
			this.mSignalKeyInputList.Remove(d);
		}
		else
		{
			this.mSignalKeyInput -= d;
		}
	}
	
	/// <summary>
	/// Unity may call this several times per frame; each call passes its own Event.current.
	/// </summary>
	public void OnGUI()
	{
		//handle touch input
		if (TouchManager != null)
		{
			TouchManager.ProcessEvent(Event.current);
		}
	}
	
	public static void AddSepiaCameraHelper(FUISepiaCameraHelper helper)
	{
		mSepiaCameraHelpers.Add(helper);
	}
	
	public static void RemoveSepiaCameraHelper(FUISepiaCameraHelper helper)
	{
		mSepiaCameraHelpers.Remove(helper);
	}
	
	public void DestroyOldRenderLayers()
	{
		for (int i = 0; i < mStages.Count; i++)
        {
            FStage stage = mStages[i];
            
            if(stage != null)
            {
                stage.Renderer.DestroyOldLayers();
            }
        }
	}

	/// <summary>
	/// A double collect overrides any pending count with 2; otherwise at least one is kept. Every
	/// call pushes the time back, so repeated calls postpone the collection.
	/// </summary>
	public static void QueueGCCollect(bool doubleCollect = false, float delay = 1.0f)
	{
		if(doubleCollect)
		{
			mCollectCount = 2;
		}
		else
		{
			mCollectCount = Math.Max(mCollectCount, 1);
		}
		mNextCollectTime = UnityEngine.Time.time + delay;
	}

	public static void UpdateGCCollect()
	{
		// Collections are then spaced one second apart: two queued with delay 10 run at about 10s
		// and 11s.
		if (mCollectCount > 0 && mNextCollectTime < UnityEngine.Time.time)
        {
			mCollectCount--;
			mNextCollectTime = (UnityEngine.Time.time + 1);
			FUtil.GCCollect();
        }
	}

	public static float GetHudAspectLerp( )
	{			
		// Height 1080 gives 0, 1290 gives 0.5, and 1500 or more gives 1. Heights below 1080 go
		// negative, for example 720 gives about -0.86.
		return ( Math.Min( 1500.0f, Futile.Screen.Height ) - 1080.0f ) / 420.0f;
	}
}
