/*
 * A debug overlay page with a top-right readout of FPS, memory, ping and the controlled player, a
 * console panel that is toggled on demand, and a stop-automation button that appears while
 * automation asks for it. Each update measures frame time on the real-time clock, averages
 * per-frame FPS over half-second windows, and then rewrites the label. HandleAddedToStage seeds
 * the timer and the last timestamp, so the first delta is measured from the moment of staging.
 * HandleInput always returns false.
 */
using System;
using UnityEngine;

public class FPageDebug : FUIPage
{
	protected static readonly Vector2 cFpsDisplaySize = new Vector2( 200, 64 );
	protected static readonly Vector2 cFpsDisplayOffset = new Vector2( 0, 32 );
	protected static readonly Vector2 cStopAutomationSize = new Vector2( 320, 64 );
	
	protected const float cUpdateInterval = 0.5f;
	
	protected float mAccum = 0; // FPS accumulated over the interval
	protected int mFrames = 0; // Frames drawn over the interval
	protected float mTimeLeft; // Left time for current interval
	
	protected float mLastTime = 0; // time of last update

	protected FNode mFPSDisplay;
	protected FLabel mFPSText;
	protected FSlicedSprite mFPSBackground;

	protected FPanelConsole mConsole;
	protected FUIButton mStopAutomationButton;


	public FPageDebug( string name ) : base( name )
	{
		mFPSDisplay = new FNode();
		mFPSDisplay.SetParent( this );
		
		mFPSBackground = new FSlicedSprite( "BlackSquare.png" );
		mFPSBackground.SetParent( mFPSDisplay );
		
		mFPSText = new FLabel( "FixedWidthStroke", "FPS <>", 32, true, false, false );
		mFPSText.SetParent( mFPSDisplay );
		
		mConsole = new FPanelConsole();
		mConsole.SetParent( this );;
		// The console is docked using its own size; LayoutPage later unparents it.
		mConsole.DockInside( this, InnerDock.BottomLeft, mConsole.Size );

		mStopAutomationButton = new FUIButton( "StopAutomation" );
		mStopAutomationButton.SetBackground( "BlackSquare.png" );
		mStopAutomationButton.SetText( "Stop Automation", "FixedWidthStroke", 32 );
		// The button is created but not parented here; HandleUpdate adds or removes it.
		mStopAutomationButton.AddHandleRelease( HandleStopAutomationButton );
	}
	
	public FPanelConsole Console
	{
		get
		{
			return mConsole;
		}
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		
		mFPSDisplay.DockInside( this, InnerDock.TopRight, cFpsDisplaySize, cFpsDisplayOffset);
		
		mFPSBackground.Color = new Color( 1.0f, 1.0f, 1.0f, 0.5f );
		
		mFPSBackground.DockInside( mFPSDisplay, InnerDock.Center, cFpsDisplaySize );
		
		mFPSText.Justify(FNode.Sides.Left, FNode.Sides.Top);
		mFPSText.DockInside( mFPSDisplay, InnerDock.Center, cFpsDisplaySize );
		
		FFPSGraph.PageDebugInit( this );

		// The console is parented only briefly so that MarkDirtyRecursive reaches it. It is then
		// unparented and shown only through ToggleConsole.
		mConsole.SetParent( this );
		MarkDirtyRecursive();
		mConsole.Unparent();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		mTimeLeft = cUpdateInterval;
		mLastTime = Time.realtimeSinceStartup;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		UpdateFPS();

		// The Stop Automation button shows while an automation mode that offers it runs.
		bool showStop = FLocalAutomation.IsRunning && FLocalAutomation.ShouldShowStopButton();
		// The button is reparented only when its visibility changes, not on every frame.
		if( showStop != mStopAutomationButton.HasParent )
		{
			if( showStop )
			{
				mStopAutomationButton.SetParent( this );
				mStopAutomationButton.DockInside( this, InnerDock.TopLeft, cStopAutomationSize, cFpsDisplayOffset );
			}
			else
			{
				mStopAutomationButton.Unparent();
			}
		}
	}
	
	protected void UpdateFPS()
	{
		float newTime = Time.realtimeSinceStartup;
		
		float delta = newTime - mLastTime;
		
		mLastTime = newTime;
		
		mTimeLeft -= delta;
		
		// This averages instantaneous rates rather than counting frames over time: frames of 0.01s
		// and 0.03s give (100 + 33.3) / 2 ≈ 66.7, where counting 2 frames in 0.04s would give 50.
		mAccum += 1.0f / delta;
		mFrames++;
		
		// Interval ended - update GUI text and start new interval
		if( mTimeLeft <= 0.0 )
		{
			// display two fractional digits (f2 format)
			float rate = mAccum / mFrames;
			
			// Bytes are divided by 1024 × 1024 to give megabytes; a value of zero or less drops
			// the memory part from the text.
			float mem = (float)FMemDebug.GetMemUsage() / 1048576.0f;

			string fpsStr = "";
			
			if( FApp.VisWorld != null && FApp.VisWorld.ControlPlayer != null )
			{
				fpsStr += "Control: " + FApp.VisWorld.ControlPlayer.Name;
			}
			
			fpsStr += mem > 0 ? string.Format( "\n{0:F2} ({1:F1}MB)", rate, mem ) : string.Format( "\n{0:F2}", rate );
			
			if( FApp.VisWorld != null &&  FApp.VisWorld.GameConnection != null )
			{
				// The ping is formatted with no decimal places.
				fpsStr += string.Format( " (ping: {0:F0})", FApp.VisWorld.GameConnection.GetMostRecentPing() );
			}
			
			// The text is written only while the label is on stage, but the counters below are
			// reset either way.
			if( mFPSText.OnStage )
			{
				mFPSText.Text = fpsStr;
			}
			
			mTimeLeft = cUpdateInterval;
			mAccum = 0.0f;
			mFrames = 0;
		}
	}
	
	public void ToggleConsole()
	{
		if( mConsole.HasParent )
		{
			mConsole.Unparent();
		}
		else
		{
			mConsole.SetParent( this );
		}
	}

	public void ShowFPS( bool v )
	{
		if( v )
		{
			mFPSDisplay.SetParent( this );
			mFPSDisplay.DockInside( this, InnerDock.TopRight, cFpsDisplaySize, cFpsDisplayOffset);
			mFPSDisplay.MarkDirtyRecursive();
		}
		else
		{
			mFPSDisplay.Unparent();
		}
	}
	
	protected void HandleBugButton( FUIButton button, FTouch touch )
	{
		FPluginRelay.ReportBug();
	}
	
	protected void HandleStopAutomationButton( FUIButton button, FTouch touch )
	{
		FLocalAutomation.Stop();
	}

	public override bool HandleInput()
	{
		return false;
	}
	
}
