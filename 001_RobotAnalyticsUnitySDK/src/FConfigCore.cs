/// <summary>
/// Engine-level switches, set by name from the game config (FConfigSystem); FConfig adds the
/// game's own.
/// </summary>
public class FConfigCore
{
	/// <summary>
	/// Each switch is a process-wide static holding the default shown, and it keeps that default
	/// until the config writes it.
	/// </summary>
	public static bool EventBasedMouse = false;
	public static bool GCFix1 = false;
	/// <summary>
	/// This is the one bool switch that starts true, so the config has to name it to turn it off.
	/// </summary>
	public static bool NestedClippingEnabled = true;
	public static bool OldTouchManager = false;
	public static bool AbAsync = false;
	public static bool AbAtlasStartOnly = false;
	public static bool AbFX = false;
	public static bool AbSound = false;
	public static bool AbUnits = false;
	public static bool AssetBundleUnloading = false;
	public static bool AssetJITPreload = false;
	public static bool AtlasUnloading = false;
	public static bool CompressedAtlases = false;
	public static bool CullNodesX = false;
	public static bool DisableConsoleSpew = false;
	public static bool DisableDynamicIcons = false;
	public static bool DontInitG = false;
	public static bool DontLoginG = false;
	public static bool DynamicFonts = false;
	public static bool HybridDynamicFonts = false;
	public static bool JITCards = false;
	public static bool JITImproved = false;
	public static bool JITSounds = false;
	public static bool JITUnits = false;
	public static bool LazyPoolFix = false;
	public static bool LoadDelayFix = false;
	public static bool LoadDelayedBundles = false;
	public static bool LoadIfAvailable = false;
	public static bool LoadOnDemandSound = false;
	public static bool LowMemTest = false;
	public static bool LowResSupport = false;
	public static bool QueuePreloadAssetBundle = false;
	public static bool RootMotion = false;
	public static bool SceneDelayLoad = false;
	public static bool SoundDataUnloading = false;
	public static bool SoundFix = false;
	public static bool TAN6463_AnimSpeed = false;
	public static bool TestDisable7330 = false;
	public static bool WideScreenSupport = false;
	/// <summary>
	/// This is the only int switch. It starts at -1 rather than 0, so a config that never names it
	/// leaves -1 in place.
	/// </summary>
	public static int VSyncLevel = -1;
}
