/*
 * Records the real time between consecutive frames in a fixed-size buffer and redraws it every
 * frame as a colored line graph. Enable creates one persistent instance the first time it is
 * enabled, then switches that instance on or off. PageDebugInit then moves the graph to the
 * screen's bottom-left corner. It attaches the graph to the debug page while the instance is
 * active and detaches it otherwise.
 */
using UnityEngine;

public class FFPSGraph : MonoBehaviour
{
	private const int cFrameHistory = 100;
	private const float cMaxFrameTime = 1f/5f;
	private const float cTargetFrameTime = 0.018f;
	private const float cWarningFrameTime = 0.034f;
	private const float cLineWidth = 2;
	private const float cWidth = (cFrameHistory * cLineWidth) * 2;
	private const float cHeight = cWidth;
	
	protected static FFPSGraph msFPSGraph;

	protected CircularBuffer<float> mFrameTimes = new CircularBuffer<float>(cFrameHistory);
	
	protected float mLastTime;
	
	private FLineNode mGraph;

	public static FFPSGraph Instance { get { return msFPSGraph; } }

	public static void Enable(bool enable)
	{
		// Does nothing until the app reports its init as complete, so no graph is created before
		// then.
		if (!FApp.InitComplete)
			return;
		
		if (enable && msFPSGraph == null)
		{
			GameObject gameObject = new GameObject("zzzzzzFPSGraph");
			DontDestroyOnLoad(gameObject);
			gameObject.layer = FPhysicsLayers.UIIndex;
			msFPSGraph = gameObject.AddComponent<FFPSGraph>();
			msFPSGraph.Init();
		}
		if (msFPSGraph != null)
		{
		    msFPSGraph.gameObject.SetActive(enable);

			if(FApp.HUD != null)
			{
				PageDebugInit(FApp.HUD.PageDebug);
			}
		}
	}

	public static void PageDebugInit(FPageDebug page)
	{
		if (page != null && Instance != null && Instance.Graph != null)
		{
			Instance.Graph.x = -Futile.Screen.HalfWidth;
			Instance.Graph.y = -Futile.Screen.HalfHeight;
            if (msFPSGraph.gameObject.activeSelf)
			    Instance.Graph.SetParent(page);
            else
                Instance.Graph.Unparent();
		}
	}

    public FLineNode Graph { get { return mGraph; } }

	private void Init ()
	{
		mGraph = new FLineNode(cLineWidth);
		mLastTime = Time.realtimeSinceStartup;
	}

	private void Update ()
	{
		// Measured with realtimeSinceStartup rather than Time.deltaTime, so the recorded gap
		// ignores time scale.
		float deltaTime = Time.realtimeSinceStartup - mLastTime;
		mLastTime = Time.realtimeSinceStartup;
		
		mFrameTimes.Add(deltaTime);
		
		if (mGraph == null)
			return;
		
		float frameTimeMax = 0f;
		
		mGraph.Points.Clear();
		mGraph.Colors.Clear();
		
		int i = 0;
		foreach (float s in mFrameTimes)
		{
			if (s > frameTimeMax)
				frameTimeMax = s;
			
			// Each sample is capped at 0.2 seconds, so with the 2000 scale the tallest point is
			// 400 units high. x advances 4 units per sample, so 100 samples span 0 to 396.
			float ss = Mathf.Min(cMaxFrameTime, s);
			
			mGraph.Points.Add(new Vector2(i * 4f, ss * 2000f));
			
			// Colors are added one per point. Above 0.034 s a point is red, above 0.018 s it is
			// yellow (blue in color-blind mode), and otherwise green (white). For example, 0.025 s
			// is yellow.
			if (s > cWarningFrameTime)
				mGraph.Colors.Add(Color.red);
			else if (s > cTargetFrameTime)
				if (FConfig.ColorBlindFPSGraph)
					mGraph.Colors.Add(Color.blue);
				else
					mGraph.Colors.Add(Color.yellow);
			else
				if (FConfig.ColorBlindFPSGraph)
					mGraph.Colors.Add(Color.white);
				else
					mGraph.Colors.Add(Color.green);
			
			i++;
		}
		
		mGraph.Invalidate();
	}
}
