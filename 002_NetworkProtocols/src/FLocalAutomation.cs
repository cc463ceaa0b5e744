using System;
using TangoMeta;
using UnityEngine;

public class FLocalAutomation : MonoBehaviour
{
   // ------------------------------
   // - Member Vars                -
   // ------------------------------
   public static FLocalAutomation Instance;
   protected FLocalAutomationMode mAutomationMode;


   // ------------------------------
   // - Public Methods             -
   // ------------------------------
   public static void Init()
   {
      // Dedicated Server Hates this.
      if( false == Application.isPlaying ) { return; }
      if( null != Instance ) { return; }

      GameObject go = new GameObject( "FLocalAutomation" );
      DontDestroyOnLoad( go );
      Instance = go.AddComponent<FLocalAutomation>();

      // The mode's class is named by a setting; none named, none runs.
      if( false == string.IsNullOrEmpty( FConfig.LocalAutomationMode ) )
      {
         Instance.mAutomationMode = CreateAutomationMode( FConfig.LocalAutomationMode );
         Debug.Log( "FLocalAutomation: mode " + FConfig.LocalAutomationMode + ( null == Instance.mAutomationMode ? " not found" : " started" ) );
      }
   }

   /// <summary> True while a mode runs that offers the debug page's Stop Automation button. </summary>
   public static bool IsRunning
   {
      get { return null != Instance && null != Instance.mAutomationMode && Instance.mAutomationMode.mShowCancelButton; }
   }

   /// <summary>
   /// Looks the type up by name; Type.GetType with a plain name only resolves in the calling
   /// assembly or mscorlib. Returns null when the name is unknown or the type does not derive from
   /// FLocalAutomationMode.
   /// </summary>
   protected static FLocalAutomationMode CreateAutomationMode( string typeName )
   {
      Type type = Type.GetType( typeName );
      if( type == null ) { return null; }       // We didn't find the class with that name.

      // Put their instance into our automation mode member so we can access the virtual methods.
      return Activator.CreateInstance( type ) as FLocalAutomationMode;
   }

   /// <summary>
   /// Runs the current automation mode once per frame. Skips during shutdown, before the app has
   /// finished initialising, or when no mode is set.
   /// </summary>
   public void Update()
   {
      // All the things this class calls are done via the use of statics.  On the App shutdown, those statics might not be valid anymore.
      if( FPluginRelay.IsAppShuttingDown ) { return; }

      // Modes read app-wide statics that are not ready until initialisation completes.
      if( false == FApp.InitComplete ) { return; }

      if( null == mAutomationMode ) { return; }

      // Currently we run the same update function all the time.  This may change.
      mAutomationMode.Update();
   }

   // ------------------------------
   // - Static and Public methods  -
   // ------------------------------
   public static bool IsInGame()
   {
      if( null == FApp.VisWorld ) { return false; }

      return true;
   }

   /// <summary>
   /// With no world loaded, a game counts as done, so a wait on this never blocks outside a match.
   /// </summary>
   public static bool IsGameDone()
   {
      if( null == FApp.VisWorld ) { return true; }

      if( FApp.VisWorld.SimWorld.IsDone == false ) { return false; }

      return true;
   }

   /// <summary>
   /// Nobody sits at an AI-against-AI game: its versus intro is readied as its Ready button does.
   /// </summary>
   public static void ReadyVersusIntro()
   {
      FPageVSIntro vsIntro = FApp.HUD.PageVSIntro;
      if( vsIntro.OnStage && !vsIntro.IsTransitioning && FApp.VisWorld.SimWorld.IsPregame )
      {
         vsIntro.HandleReadyButton( null, default( FTouch ) );
      }
   }

   // Determines whether we're sitting at the main menu with no visible windows open.
   public static bool IsIdleAtMainMenu()
   {
      // If app is starting or quitting then we are not idle
      if( FApp.IsStartingGame == true ) { return false; }
      if( FApp.IsQuittingGame == true ) { return false; }

      // Check what is currently the top of the main menu stack.
      if( null == FApp.HUD || null == FApp.HUD.PageBlade ) { return false; }
      // A page that is off stage or mid-transition cannot take input yet, so it does not count as
      // idle.
      if( FApp.HUD.PageBlade.OnStage == false || FApp.HUD.PageBlade.IsTransitioning == true ) { return false; }

      // We could still have overlays, but we don't care about them, and they can't interact with the U Stack.
      return true;
   }

   public static bool ShouldShowStopButton()
   {
      return true;
   }

   /// <summary>
   /// Stops the active mode and drops it, so Update becomes a no-op until a new mode is set.
   /// </summary>
   public static void Stop()
   {
      if( null == Instance ) { return; }

      // Stop Running.
      if( null != Instance.mAutomationMode )
      {
         Instance.mAutomationMode.Stop();
         Instance.mAutomationMode = null;
         Debug.Log( "FLocalAutomation: stopped" );
      }
   }

   /// <summary>
   /// Frame stats are cleared after printing by default, so each log covers only the frames since
   /// the previous call.
   /// </summary>
   public static void LogStats( string message, bool clear = true )
   {
      if( null != Instance && null != Instance.mAutomationMode )
      {
         // Print a message with current frame rate info
         Instance.mAutomationMode.PrintFrameStats( message );
         
         if( clear )
         {
            Instance.mAutomationMode.ClearFrameStats();
         }
      }
   }

   /// <summary>
   /// Integer overload for callers that cannot reference the enum. The int is cast without
   /// checking, so an undefined value passes through as an unnamed HistogramType.
   /// </summary>
   public static void RecordHistogramData( int typeInt, string key, double value )
   {
      if( null == Instance ) { return; }

      FHistogramLogger.HistogramType type = (FHistogramLogger.HistogramType)typeInt;

      if( null != Instance.mAutomationMode )
      {
         Instance.mAutomationMode.RecordHistogramData( type, key, value );
      }
   }

   public static void RecordHistogramData( FHistogramLogger.HistogramType type, string key, double value )
   {
      if( null == Instance ) { return; }
      
      if( null != Instance.mAutomationMode )
      {
         Instance.mAutomationMode.RecordHistogramData( type, key, value );
      }
   }
}
