/*
 * Turns one- and two-finger touches into camera movement over a ground plane at y = 0: one touch
 * drags, a second touch pinches to set camera height, and a per-frame update eases the camera back
 * inside soft limits, plays timed camera flights and carries glide momentum. Futile touch
 * callbacks store screen positions and call ProcessMove and ProcessZoom, which re-aim the camera
 * so the world point held in mStartWorldPos stays under the finger or the two-finger midpoint.
 * HandleUpdate runs each frame once StartUpdating registers it, and StartUpdating also fills the
 * look-at boundaries. Taps the page claims through HandleWorldTap go to its move, release and
 * cancel handlers instead of moving the camera.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One timed sample of look-at movement during a drag, in world units per second; samples older
/// than cGlideSetWindow are pruned.
/// </summary>
public class FWorldScrollVelocityEntry
{
	public float                Time;
	public Vector3              Velocity;

	public FWorldScrollVelocityEntry()
	{
	}
}

public partial class FVisWorldTouchableInterface : FSingleTouchableInterface, FInputHandlerInterface
{
	/// <summary>
	/// -1 means no touch; a live first touch is stored as 0 and a second as 1, matching the finger
	/// id the second-touch handler accepts.
	/// </summary>
	protected int       			   mFirstTouchID = -1;
	protected Vector3	 	         mFirstStartScreenPos;
	protected Vector3	 	         mFirstScreenPos;
	protected bool                 mFirstTouchUpdated;

	/// <summary>
	/// Ground point grabbed at the start of a drag or pinch; ProcessMove keeps this point under the
	/// finger or the midpoint.
	/// </summary>
	protected Vector3    			     mStartWorldPos;

	protected int       			   mSecondTouchID = -1;
	protected Vector3	 		       mSecondStartScreenPos;
	protected Vector3	 		       mSecondScreenPos;
	/// <summary>
	/// Finger spacing and camera height captured when the second touch begins; ProcessZoom scales
	/// the height by their ratio to the current spacing.
	/// </summary>
	protected float 	 	           mStartFirstSecondPosDist = 0f;
	protected float 	 	           mStartZoomHeight;
	
	protected bool				         mCanDrag;
	protected bool				         mDragging;
	protected bool				         mGliding;
	/// <summary>
	/// Look-at is past its boundaries; HandleUpdate pulls it back while no drag is active.
	/// </summary>
	protected bool				         mOutOfBounds;
	/// <summary>
	/// Camera height is past the soft min or max; HandleUpdate eases it back once the second finger
	/// lifts.
	/// </summary>
	protected bool				         mZoomOutOfBounds;
	protected float				         mLastHandleUpdateTime;
	
	protected Vector3			         mLastDragLookAtPos;
	protected float				         mLastDragUpdateTime;
  protected float              mDragStartTime;
	protected List<FWorldScrollVelocityEntry> mVelocityEntries = new List<FWorldScrollVelocityEntry>();
	protected Vector3			         mVelocity;
	protected Vector3			         mPrevGlideVelocity;

	protected bool				         mFlyingEnabled;
	protected Vector3			         mFlyingStartPos;
	protected Vector3			         mFlyingEndPos;
	protected float				         mFlyingDuration;
	protected float				         mFlyingCurrentTime;
	protected string             mFlyingName;
	
  /// <summary>
  /// Drag threshold in 160-dpi pixels; ConvertPixelsToCurrentPPI scales it to the device, so 25
  /// becomes 50 at 320 dpi.
  /// </summary>
  protected const float        cDefaultDragThreshold         = 25.0f;
  protected const float        cReducedDragPercent           = 0.50f;
  protected const float        cGlideCutoffSpeed             = 10.0f;
  /// <summary>
  /// Velocity samples older than this many seconds are dropped by RemoveOldVelocityEntries.
  /// </summary>
  protected const float        cGlideSetWindow               = 0.25f;
  protected const float        cGlideDrag                    = 4.0f;
  protected const float        cPrevGlideDrag                = 10.0f;
  protected const float        cPrevGlideDragTimeout         = 0.25f;
  protected const float        cMaxGlideSpeed                = 500.0f;
  protected const float        cRestoreExponent              = 1.50f;
  protected const float        cMinRestoreFactor             = 6.0f;
  protected const float        cSoftBoundaryPercent          = 0.25f;
  protected const float        cHardBoundaryPercent          = 1.00f;
  protected const float        cZoomRestoreExponent          = 5.50f;
  protected const float        cMinZoomRestoreFactor         = 8.0f;
  protected const float        cZoomTensionDistance          = 2.0f;
  protected const float        cFlyingDuration               = 0.45f;

  /// <summary>
  /// True while the page has claimed the current tap; touch moves, releases and cancels go to the
  /// page and the camera stays put.
  /// </summary>
  protected bool               mUIOwnsTap = false;
	protected FVisWorld			     mVisWorld;
	protected FPageVisWorld		   mPageVisWorld;
	
	/// <summary>
	/// Look-at rectangles at zoom scale 0 and 1, with x on world x and y on world z;
	/// CalcLookAtBoundariesForCurrentZoom blends between them.
	/// </summary>
	protected Rect				       mMinZoomLookAtPosBoundaries = new Rect();
	protected Rect				       mMaxZoomLookAtPosBoundaries = new Rect();

	protected Vector2 			     mTerrainSizeOnScreen = new Vector2(20.0f, 20.0f);
	protected Vector2            mTerrainSafeZoneOffsetMin = new Vector2(-10.0f, -10.0f);
	protected Vector2            mTerrainSafeZoneOffsetMax = new Vector2(10.0f, 10.0f);
	
	
	public FVisWorldTouchableInterface(FVisWorld visWorld)
	{
		mVisWorld = visWorld;
		mPageVisWorld = mVisWorld.PageVisWorld;

    	mFirstTouchID = -1;
    	mSecondTouchID = -1;
    
    	mStartFirstSecondPosDist = 0.0f;
    	mStartZoomHeight = 15.0f;
    	
    	mCanDrag = true;
    	mDragging = false;
    	mGliding = false;
    	mOutOfBounds = false;
    	mZoomOutOfBounds = false;
    	
    	mLastDragUpdateTime = 0.0f;
    	mDragStartTime = 0.0f;
    	mVelocity = Vector3.zero;
    	mPrevGlideVelocity = Vector3.zero;

		mFlyingEnabled = false;
		mFlyingDuration = 0.0f;
		mFlyingCurrentTime = 0.0f;
    	
    	mUIOwnsTap = false;
	}

	protected bool TouchStarted
	{
		get { return mFirstTouchID != -1 || mSecondTouchID != -1; }
	}
	protected bool HaveFirstTouch
	{
		get { return mFirstTouchID != -1; }  
	}
	protected bool HaveSecondTouch
	{
		get { return mSecondTouchID != -1; }  
	}
	public bool FlyingEnabled
	{
	  get { return mFlyingEnabled; }
	}

	public string LogName
	{
		get { return "WorldTouchableInterface"; }
	}

	public bool HandleInput()
	{
		return false;
	}

	/// <summary>
	/// Registers for single touches and per-frame updates and loads the look-at boundaries;
	/// StopUpdating undoes the two registrations.
	/// </summary>
	public void StartUpdating()
	{
		Futile.TouchManager.AddSingleTouchTarget(this);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
		InitializeLookAtPosBoundaries();
	}
	
	public void StopUpdating()
	{
		Futile.TouchManager.RemoveSingleTouchTarget(this);
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}
	
	//FSingleTouchableInterface
	public int TouchPriority
	{
		get { return 1000; }
	}
	public FNode SingleTouchableNode
	{
		get { return null; }
	}

	public bool WantAdditionalTouches
	{
		get { return true; }
	}

  /// <summary>
  /// Only finger id 1 is treated as the second touch; other extra fingers are ignored, as are all
  /// extra fingers while the page owns the tap.
  /// </summary>
  public void HandleAdditionalTouch(FTouch touch)
  {
	  if(touch.FingerId != 1)
    {
      return;
    }
    
    if(IsCameraMovementAllowed() == false)
    {
      return;
    }
    
    if(mUIOwnsTap)
    {
      return;
    }

    switch(touch.Phase)
	  {
      case TouchPhase.Began:
		  {
			  mSecondTouchID = 1;
			  HandleSecondTouchBegan(touch);
        break;
		  }


      case TouchPhase.Moved:
		  {
			  HandleSecondTouchUpdate(touch);
        break;
		  }

      case TouchPhase.Ended:
      case TouchPhase.Canceled:
		  {
			  HandleSecondTouchEnded(touch);
			  // Cleared after the end handler runs so that handler still sees the second touch as
			  // present.
			  mSecondTouchID = -1;
        break;
		  }

    }
  }

	/// <summary>
	/// Exchanges id, start and current screen position of the two touches so the roles of the two
	/// fingers are swapped.
	/// </summary>
	protected void SwapTouches()
	{
    FCoreUtil.Swap(ref mFirstTouchID, ref mSecondTouchID);
    FCoreUtil.Swap(ref mFirstStartScreenPos, ref mSecondStartScreenPos);
    FCoreUtil.Swap(ref mFirstScreenPos, ref mSecondScreenPos);
	}

	public bool IsCameraMovementAllowed()
	{
		return false;
	}
	
	//FSingleTouchableInterface
	public bool HandleSingleTouchBegan(FTouch touch, FSingleTouchableInterface ignoreTouchable = null)
	{
    if(IsCameraMovementAllowed() == false)
    {
      return true;
    }

		// A first touch is already tracked, so the new one is accepted without restarting the
		// gesture.
		if(mFirstTouchID >= 0)
		{
			return true;
		}

		mFirstTouchID = 0;
		return (HandleFirstTouchBegan(touch));
	}
	
	//FSingleTouchableInterface
	public void HandleSingleTouchMoved(FTouch touch)
	{
    if(IsCameraMovementAllowed() == false)
    {
      return;
    }

    HandleFirstTouchUpdate(touch);
	}
	
	//FSingleTouchableInterface
	public void HandleSingleTouchEnded(FTouch touch)
	{
    if(IsCameraMovementAllowed())
    {
      HandleFirstTouchEnded(touch);
    }
    
    // Lifting the first finger resets both touch ids, ending any pinch along with the drag.
    mFirstTouchID = -1;
    mSecondTouchID = -1;
	}
	
	//FSingleTouchableInterface
	public void HandleSingleTouchCanceled(FTouch touch)
	{
    if(IsCameraMovementAllowed())
    {
      HandleFirstTouchCanceled(touch);
    }
    
    mFirstTouchID = -1;
    mSecondTouchID = -1;
	}

	//FSingleTouchableInterface
	public bool CanHandleTouch(FTouch touch, FSingleTouchableInterface singleTouchable = null)
	{
		return (false);
	}
	
	/// <summary>
	/// Records where the finger went down and the current look-at for velocity tracking, stops any
	/// glide or flight, and otherwise offers the touch to the page as a tap.
	/// </summary>
	protected bool HandleFirstTouchBegan(FTouch touch)
	{
		Vector3	screenPoint = FVisWorld.ConvertFutileTouchToScreenPos(touch);
		
		mFirstStartScreenPos = screenPoint;
		mFirstScreenPos = screenPoint;
		mDragging = false;
		mFirstTouchUpdated = false;
		
		GetLookAtTerrainPoint(out mLastDragLookAtPos);
		mLastDragUpdateTime = Time.realtimeSinceStartup;
    mDragStartTime = mLastDragUpdateTime;
		mVelocityEntries.Clear();
		
		if(mGliding || mFlyingEnabled)
		{
			//If we're gliding, and moving quickly, then start a new drag at this location.
			if(mGliding && mVelocity.sqrMagnitude > 10.0f * 10.0f)
			{
        // Catching a glide faster than 10 units per second starts a drag here at once, skipping
        // the drag threshold.
        if (UpdateStartWorldPosAtScreenPos(screenPoint))
        {
          mDragging = true;
        }
			}
			
			mVelocity = Vector3.zero;
			mGliding = false;
			mFlyingEnabled = false;
		}

		// Only a touch that did not start a drag is offered to the page; if HandleWorldTap returns
		// true, later moves go to the page.
		if(mDragging == false)
		{
			if(mPageVisWorld.HandleWorldTap(touch))
			{
				mUIOwnsTap = true;
			}
			else
			{
				mUIOwnsTap = false;
			}
		}
		else
		{
			mUIOwnsTap = false;
		}
		
		return (true);
	}
 
	/// <summary>
	/// Before a drag starts, waits for the finger to pass the threshold and re-anchors the start at
	/// that point so the camera does not jump by the threshold distance; once dragging, moves and
	/// zooms the camera and records a velocity sample.
	/// </summary>
	protected void HandleFirstTouchUpdate(FTouch touch)
	{
		mFirstTouchUpdated = true;
		Vector2	futilePos = Futile.GlobalPosToScreen(touch);

		//If the UI is tapping, then the world shouldn't be moving, but we still need to update the UI.
		if(mUIOwnsTap)
		{
			mPageVisWorld.HandleWorldMove(null, touch);
			return;
		}
		
		if(mDragging == false && mGliding == false)
		{
			if(mCanDrag && Vector3.Distance((Vector3) futilePos, mFirstStartScreenPos) > ConvertPixelsToCurrentPPI(cDefaultDragThreshold))
			{
				mFirstStartScreenPos = (Vector3) futilePos;
				mFirstScreenPos = (Vector3) futilePos;
        if (UpdateStartWorldPosAtScreenPos((Vector3) futilePos))
        {
          // The drag only starts if the screen point maps onto the terrain; otherwise the next
          // move tries again.
          mDragging = true;
        }
			}
		}
		else
		{
			mFirstScreenPos = (Vector3) futilePos;
			
			ProcessMove();
      if (HaveSecondTouch)
      {
			  // While pinching, the first finger's moves also update zoom, since zoom depends on
			  // the spacing of both fingers.
			  ProcessZoom();
      }
			
			Vector3 lookAtPos;
			if(GetLookAtTerrainPoint(out lookAtPos))
			{
				Vector3 diff = lookAtPos - mLastDragLookAtPos;
				float currentTime = Time.realtimeSinceStartup;
				float deltaTime = currentTime - mLastDragUpdateTime;
				
				//New entry system.
				if(deltaTime > FMath.Epsilon)
				{
          // Velocity sample is look-at change over elapsed real time, e.g. 2 units in 0.05 s gives
          // 40 units/s; samples with near-zero elapsed time are skipped to avoid dividing by about
          // zero.
          FWorldScrollVelocityEntry velocityEntry = new FWorldScrollVelocityEntry();
					velocityEntry.Time = currentTime;
					velocityEntry.Velocity = diff / deltaTime;
					mVelocityEntries.Add(velocityEntry);
				}

        RemoveOldVelocityEntries();
        
				mLastDragLookAtPos = lookAtPos;
				mLastDragUpdateTime = currentTime;
			}
			
			mVisWorld.UpdateUnitUINodes();
		}
	}
	
	/// <summary>
	/// If the finger passed the threshold but no move event came, a drag is started at the start
	/// point and one update is run so the release position still moves the camera.
	/// </summary>
	protected void HandleFirstTouchEnded(FTouch touch)
	{
		Vector3	screenPoint = FVisWorld.ConvertFutileTouchToScreenPos(touch);

		//If the UI is tapping, then the world shouldn't be moving, but we still need to update the UI.
		if(mUIOwnsTap)
		{
			mPageVisWorld.HandleWorldRelease(null, touch);
			mUIOwnsTap = false;
			return;
		}
		
		bool gestureMoved = (Vector3.Distance(screenPoint, mFirstStartScreenPos) > ConvertPixelsToCurrentPPI(cDefaultDragThreshold));
		if(gestureMoved && (mFirstTouchUpdated == false))
		{
      UpdateStartWorldPosAtScreenPos(mFirstStartScreenPos);
      mDragging = true;
			HandleFirstTouchUpdate(touch);
		}

		bool doScroll = mDragging;
		mCanDrag = true;
		mDragging = false;

    // A plain tap with no drag on an active world stops all remaining momentum.
    if(!doScroll && !gestureMoved && mVisWorld.IsActive)
    {
      mVelocity = Vector3.zero;
      mPrevGlideVelocity = Vector3.zero;
    }
		
		mVelocityEntries.Clear();
	}

	/// <summary>
	/// Resets drag state and tells the page of the cancel if it had claimed the tap; the camera is
	/// left where it is.
	/// </summary>
	protected void HandleFirstTouchCanceled(FTouch touch)
	{
		mCanDrag = true;
		mDragging = false;
		if(mUIOwnsTap)
		{
			mPageVisWorld.HandleWorldCancel(null, touch);
			mUIOwnsTap = false;
		}
	}

	/// <summary>
	/// A second finger always switches to drag mode and stops glide and flight; the world point
	/// under the midpoint of both fingers becomes the new anchor.
	/// </summary>
	protected void HandleSecondTouchBegan(FTouch touch)
	{
		mDragging = true;
		mVelocity = Vector3.zero;
    mPrevGlideVelocity = Vector3.zero;
		mGliding = false;
		mFlyingEnabled = false;

		Vector3 screenPoint = FVisWorld.ConvertFutileTouchToScreenPos(touch);

		mSecondStartScreenPos = screenPoint;
		mSecondScreenPos = screenPoint;
		
    Vector3 centerPoint = mFirstScreenPos + mSecondScreenPos;
    centerPoint *= 0.5f;
    
		UpdateStartWorldPosAtScreenPos(centerPoint);
		// Baseline for ProcessZoom: at this spacing the camera height equals mStartZoomHeight.
		mStartFirstSecondPosDist = Vector3.Distance(mFirstScreenPos, mSecondScreenPos);
		mStartZoomHeight = mVisWorld.GetCameraHeight();
	}

	protected void HandleSecondTouchUpdate(FTouch touch)
	{
		Vector3 screenPoint = FVisWorld.ConvertFutileTouchToScreenPos(touch);

    mSecondScreenPos = screenPoint;
		ProcessMove();
    ProcessZoom();
		mVisWorld.UpdateUnitUINodes();
	}
	
	/// <summary>
	/// Re-anchors on the remaining finger so a one-finger drag continues from its current spot
	/// without the camera jumping.
	/// </summary>
	protected void HandleSecondTouchEnded(FTouch touch)
	{
    UpdateStartWorldPosAtScreenPos(mFirstScreenPos);
	}

	/// <summary>
	/// Shrinks each axis by dt * decelConstant of itself, e.g. x = 10, constant 4, dt 0.1 gives 6;
	/// the checks below stop x or z from changing sign when that product passes 1. Only x and z are
	/// handled.
	/// </summary>
	protected void DecelVelocity(ref Vector3 vel, float decelConstant, float dt)
	{
		Vector3 decel = dt * decelConstant * vel;
		vel = vel - decel;
		
		//Don't decrease by too much.
		if(decel.x > 0.0f && vel.x < 0.0f)
		{
			// Deceleration overshot past zero on this axis, so the axis stops instead of
			// reversing.
			vel.x = 0.0f;
		}
		if(decel.x < 0.0f && vel.x > 0.0f)
		{
			vel.x = 0.0f;
		}
		if(decel.z > 0.0f && vel.z < 0.0f)
		{
			vel.z = 0.0f;
		}
		if(decel.z < 0.0f && vel.z > 0.0f)
		{
			vel.z = 0.0f;
		}
	}
	
	/// <summary>
	/// Per-frame step driven by real time: decays old glide velocity while dragging, plays a
	/// flight, eases zoom and look-at back inside limits, carries glide momentum, and refreshes
	/// unit UI if anything moved.
	/// </summary>
	protected void HandleUpdate()
	{
		float currentTime = Time.realtimeSinceStartup;
		float dt = currentTime - mLastHandleUpdateTime;
		mLastHandleUpdateTime = currentTime;
		
		//We should never dt quite this big, so for debugging, just assume small dt.
		if(dt > 0.1f)
    {
      // Caps the step at 0.1 s so a long pause does not produce one large jump.
      dt = 0.1f;
    }
    
    bool doScrollUpdate = false;

		if(mDragging)
		{
			// Old glide velocity decays quickly during a new drag and is zeroed once the drag is
			// older than cPrevGlideDragTimeout.
			DecelVelocity(ref mPrevGlideVelocity, cPrevGlideDrag, dt);
			if(currentTime - mDragStartTime > cPrevGlideDragTimeout)
			{
			  mPrevGlideVelocity = Vector3.zero;
			}
		}
		
		if(mFlyingEnabled)
		{
			mFlyingCurrentTime += dt;
			if(mFlyingCurrentTime > mFlyingDuration)
			{
        if(string.IsNullOrEmpty(mFlyingName) == false)
        {
          // A named flight is reported to the HUD when it completes, and the name is cleared so it
          // is reported once.
          FApp.HUD.CompletedCameraMoves.Add(mFlyingName);
        }
        mFlyingName = string.Empty;
				mFlyingEnabled = false;
				mFlyingCurrentTime = mFlyingDuration;
			}
			
			float flyingT = 1.0f;
			if(mFlyingDuration > FMath.Epsilon)
			{
				// Quartic ease-out from 0 to 1 over the flight duration; a zero duration skips
				// easing and jumps straight to the end position.
				flyingT = GoEaseQuartic.EaseOut(mFlyingCurrentTime, 0.0f, 1.0f, mFlyingDuration);
			}
			
			Vector3 newPos = Vector3.Lerp(mFlyingStartPos, mFlyingEndPos, flyingT);
			mVisWorld.SetCameraPos(newPos);
			doScrollUpdate = true;
		}
		
		// Zoom is eased back only after the second finger lifts, so the pinch is not fought while
		// it is active.
		if(mZoomOutOfBounds && (HaveSecondTouch == false))
		{
			doScrollUpdate = true;
		
			float restoreFactor = 0.0f;
			float currentZoomHeight = mVisWorld.GetCameraHeight();
			float overByAmount = 0.0f;
			if(currentZoomHeight < mVisWorld.CameraParams.SoftMinHeight)
			{
				overByAmount = mVisWorld.CameraParams.SoftMinHeight - currentZoomHeight;
			}
			else if(currentZoomHeight > mVisWorld.CameraParams.SoftMaxHeight)
			{
				overByAmount = mVisWorld.CameraParams.SoftMaxHeight - currentZoomHeight;
			}
			// Worked example: soft min 5, height 3 gives over 2, factor 1 - e^-5.5 ≈ 0.996, raised
			// to the floor of 8; at dt 0.05 the step is 2 * 0.4 = 0.8, so the height becomes 3.8.
			restoreFactor = Mathf.Abs(overByAmount) / 2.0f;
			restoreFactor = 1.0f - Mathf.Exp(-restoreFactor * cZoomRestoreExponent);
			if(restoreFactor < cMinZoomRestoreFactor)
			{
				restoreFactor = cMinZoomRestoreFactor;
			}
			
			overByAmount *= (dt * restoreFactor);
			
			float newZoomHeight = currentZoomHeight + overByAmount;
			mVisWorld.SetCameraHeight(newZoomHeight);
			
			// Stays flagged until the height is within epsilon of the soft range, so the easing
			// repeats on later frames.
			mZoomOutOfBounds = false;
			if(newZoomHeight < mVisWorld.CameraParams.SoftMinHeight - FMath.Epsilon ||
				 newZoomHeight > mVisWorld.CameraParams.SoftMaxHeight + FMath.Epsilon)
			{
				mZoomOutOfBounds = true;
			}
			
			// After the height change the ground point under the first finger shifts, so the
			// anchor is re-taken there to keep a drag steady.
			if(HaveFirstTouch)
			{
				UpdateStartWorldPosAtScreenPos(mFirstScreenPos);
			}
		}
		
		// Pulls the look-at back toward the zoom-dependent boundaries each frame while no drag is
		// active, with per-axis factors built the same way as the zoom restore above.
		if(mOutOfBounds && mDragging == false)
		{
			doScrollUpdate = true;
			
			Vector3 lookAtPos;
			float distanceCameraToTerrain;
			GetLookAtTerrainPoint(out lookAtPos, out distanceCameraToTerrain);
			
			float zoomScale = mVisWorld.GetZoomScale();
			float xmin, xmax, ymin, ymax;
			CalcLookAtBoundariesForCurrentZoom(zoomScale, out xmin, out ymin, out xmax, out ymax);
			
			float restoreFactorX = 0.0f;
			float restoreFactorZ = 0.0f;
		
			Vector3 overByAmount = Vector3.zero;
			if(lookAtPos.x < xmin)
			{
				overByAmount.x = xmin - lookAtPos.x;
			}
			else if(lookAtPos.x > xmax)
			{
				overByAmount.x = xmax - lookAtPos.x;
			}
			
			if(lookAtPos.z < ymin)
			{
				overByAmount.z = ymin - lookAtPos.z;
			}
			else if(lookAtPos.z > ymax)
			{
				overByAmount.z = ymax - lookAtPos.z;
			}
			
			restoreFactorX = Mathf.Abs(overByAmount.x);
			restoreFactorZ = Mathf.Abs(overByAmount.z);
			
			restoreFactorX = 1.0f - Mathf.Exp(-restoreFactorX * cRestoreExponent);
			restoreFactorZ = 1.0f - Mathf.Exp(-restoreFactorZ * cRestoreExponent);
			
			if(restoreFactorX < cMinRestoreFactor)
			{
				restoreFactorX = cMinRestoreFactor;
			}
			
			if(restoreFactorZ < cMinRestoreFactor)
			{
				restoreFactorZ = cMinRestoreFactor;
			}
			
			overByAmount.x *= (dt * restoreFactorX);
			overByAmount.z *= (dt * restoreFactorZ);
			
			// While gliding, the correction is also turned into a velocity change that pushes
			// against the glide on one axis, clamped at zero so it cannot reverse the glide; only
			// the first matching case runs.
			if(mGliding)
			{
				//Counter the decel of the glide so that it keeps pushing off the edge.
				Vector3 velocityDecel = (1.0f / dt) * overByAmount;
				
				//Add to our momentum, but don't allow it to reverse direction.
				if(mVelocity.x < 0.0f && velocityDecel.x > 0.0f)
				{
					mVelocity.x += velocityDecel.x;
					if(mVelocity.x > 0.0f)
					{
						mVelocity.x = 0.0f;
					}
				}
				else if(mVelocity.x > 0.0f && velocityDecel.x < 0.0f)
				{
					mVelocity.x += velocityDecel.x;
					if(mVelocity.x < 0.0f)
					{
						mVelocity.x = 0.0f;
					}
				}
				else if(mVelocity.z < 0.0f && velocityDecel.z > 0.0f)
				{
					mVelocity.z += velocityDecel.z;
					if(mVelocity.z > 0.0f)
					{
						mVelocity.z = 0.0f;
					}
				}
				else if(mVelocity.z > 0.0f && velocityDecel.z < 0.0f)
				{
					mVelocity.z += velocityDecel.z;
					if(mVelocity.z < 0.0f)
					{
						mVelocity.z = 0.0f;
					}
				}
			}
			
			// Applies the corrected look-at with clamping on, which also resets mOutOfBounds.
			SetCameraPosFromLookAtPos(lookAtPos + overByAmount, distanceCameraToTerrain, true);
			
			if(overByAmount.magnitude < FMath.Epsilon)
			{
				mOutOfBounds = false;
			}
		}
		
		// Moves the look-at by velocity * dt, then decays and caps the velocity at ±500 on x and z
		// with y zeroed; gliding ends once speed drops below 0.1.
		if(mGliding && mDragging == false)
		{
			doScrollUpdate = true;
			
			Vector3 lookAtPos;
			float distanceCameraToTerrain;
			if(GetLookAtTerrainPoint(out lookAtPos, out distanceCameraToTerrain))
			{
				Vector3 delta = dt * mVelocity;
				lookAtPos += delta;
				
				DecelVelocity(ref mVelocity, cGlideDrag, dt);
				
				//Clamp at speed.
				mVelocity.x = Mathf.Clamp(mVelocity.x, -cMaxGlideSpeed, cMaxGlideSpeed);
				mVelocity.y = 0.0f;
				mVelocity.z = Mathf.Clamp(mVelocity.z, -cMaxGlideSpeed, cMaxGlideSpeed);
				
				SetCameraPosFromLookAtPos(lookAtPos, distanceCameraToTerrain, true);
			}
			else
			{
				mVelocity = Vector3.zero;
			}
			
			if(mVelocity.magnitude < 0.1f)
			{
				mGliding = false;
			}
		}
		
		if(doScrollUpdate)
		{
			mVisWorld.UpdateUnitUINodes();
		}
	}

	/// <summary>
	/// Stores the terrain point under the screen point as the drag anchor; on failure the previous
	/// anchor stays, and the result tells callers whether to start dragging.
	/// </summary>
	protected bool UpdateStartWorldPosAtScreenPos(Vector3 screenPoint)
	{
		Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
		bool success = mVisWorld.ConvertScreenPosToTerrainPos(screenPoint, out pos);
    if(success == true)
    {
		  mStartWorldPos = pos;
    }
    return success;
	}
	
	/// <summary>
	/// Re-aims the camera so the anchor world point lies under the finger or the two-finger
	/// midpoint: it walks back from the anchor, opposite the ray through that screen point, by the
	/// camera-to-ground distance along that ray to find where the camera should be, then takes the
	/// new look-at at the current view distance along the camera's forward.
	/// </summary>
	protected void ProcessMove()
	{
		Camera cam = mVisWorld.Camera;
		if(cam == null)
		{
			return;
		}
		
		Vector3 screenPoint = mFirstScreenPos;
		if(HaveSecondTouch)
		{
			screenPoint = mFirstScreenPos + mSecondScreenPos;
			screenPoint *= 0.5f;
		}
		
		Ray screenRay = cam.ScreenPointToRay(screenPoint);
		// Cosine between the touch ray and straight down; zero or negative means the ray never
		// reaches the ground, so the move is skipped.
		float dotVal = Vector3.Dot(screenRay.direction.normalized, new Vector3(0.0f, -1.0f, 0.0f));
		if(dotVal < FMath.Epsilon) //Don't allow looking above horizon.
		{
			return;
		}

		//In case this is higher than the terrain, bring it back down to the terrain plane.
		Vector3 cameraPosDown = screenRay.GetPoint(screenRay.origin.y / dotVal);
		
		//Calc the camera position on the plane from the start world pos by going opposite the screen ray direction.
		float startWorldPosHeight = 0.0f;
		// An anchor above the ground shortens the walk back by its height measured along the ray.
		if(mStartWorldPos.y > 0.0f)
		{
			startWorldPosHeight = mStartWorldPos.y / dotVal;
		}
		
		Ray revScreenRay = new Ray(mStartWorldPos, new Vector3(-1.0f * screenRay.direction.x, -1.0f * screenRay.direction.y, -1.0f * screenRay.direction.z));
		float screenRayDistance = (Vector3.Distance(cameraPosDown, cam.transform.position) - startWorldPosHeight);
		Vector3 startWorldPosForScreenRay = revScreenRay.GetPoint(screenRayDistance);
		
		Vector3 lookAtPos;
		float distanceCameraToTerrain;
		if(GetLookAtTerrainPoint(out lookAtPos, out distanceCameraToTerrain) == false)
		{
			return;
		}
		
		//Calculate the new look at pos from our ray.
		Ray terrainRay = new Ray(startWorldPosForScreenRay, cam.transform.forward);
		Vector3 newLookAtPos = terrainRay.GetPoint(distanceCameraToTerrain);
		
		bool enforceBounds = true;
		if(enforceBounds)
		{
			//Clamp to the current boundaries.
			float zoomScale = mVisWorld.GetZoomScale();
			float xmin, xmax, ymin, ymax;
			CalcLookAtBoundariesForCurrentZoom(zoomScale, out xmin, out ymin, out xmax, out ymax);
			
			// Past a boundary, each line pulls the point half-way back, e.g. xmin -10 and x -14
			// give -12; SetCameraPosFromLookAtPos then clamps fully.
			newLookAtPos.x += (xmin - Mathf.Min(newLookAtPos.x, xmin)) * cReducedDragPercent;
			newLookAtPos.x += (xmax - Mathf.Max(newLookAtPos.x, xmax)) * cReducedDragPercent;
			newLookAtPos.z += (ymin - Mathf.Min(newLookAtPos.z, ymin)) * cReducedDragPercent;
			newLookAtPos.z += (ymax - Mathf.Max(newLookAtPos.z, ymax)) * cReducedDragPercent;
		}
		
		//Update the camera position.
		SetCameraPosFromLookAtPos(newLookAtPos, distanceCameraToTerrain, true);
	}
	
	/// <summary>
	/// Height scales inversely with finger spacing, e.g. start height 15 at 200 px, now 400 px
	/// gives 7.5; spacing under 1 is treated as 1 to avoid dividing by zero, and height is set
	/// before the soft limits are checked.
	/// </summary>
	protected void ProcessZoom()
	{
		float dist = Vector3.Distance(mFirstScreenPos, mSecondScreenPos);
		float zoomHeight = mStartZoomHeight / Mathf.Max(dist, 1.0f) * mStartFirstSecondPosDist;
		
		mVisWorld.SetCameraHeight(zoomHeight);
		
		mZoomOutOfBounds = false;
		if(zoomHeight < mVisWorld.CameraParams.SoftMinHeight - FMath.Epsilon ||
			 zoomHeight > mVisWorld.CameraParams.SoftMaxHeight + FMath.Epsilon)
		{
			mZoomOutOfBounds = true;
		}
	}
	
	/// <summary>
	/// Where the camera's view line meets the ground (y = 0), and how far that is from the camera;
	/// false when the camera looks at or above the horizon.
	/// </summary>
	public bool GetLookAtTerrainPoint(out Vector3 terrainPoint, out float distanceCameraToTerrain)
	{
		// Worked example: camera at y 10 with forward y -0.5 gives a distance of 20 to the ground.
		terrainPoint = Vector3.zero;
		distanceCameraToTerrain = 0.0f;
		Camera cam = mVisWorld.Camera;
		if(cam == null)
		{
			return false;
		}
		Vector3 forward = cam.transform.forward.normalized;
		if(forward.y > -FMath.Epsilon)
		{
			return false;
		}
		distanceCameraToTerrain = -cam.transform.position.y / forward.y;
		terrainPoint = cam.transform.position + forward * distanceCameraToTerrain;
		return true;
	}

	protected bool GetLookAtTerrainPoint(out Vector3 terrainPoint)
	{
		float distanceCameraToTerrain;
		return (GetLookAtTerrainPoint(out terrainPoint, out distanceCameraToTerrain));
	}
	
	/// <summary>
	/// Places the camera distanceCameraToTerrain back from the look-at, opposite its forward; with
	/// bound true the look-at is clamped to the current boundaries, otherwise it is left alone and
	/// mOutOfBounds is set.
	/// </summary>
	public void SetCameraPosFromLookAtPos(Vector3 lookAtPos, float distanceCameraToTerrain, bool bound)
	{
		float zoom = mVisWorld.GetZoomScale();
		float xmin, ymin, xmax, ymax;
		CalcLookAtBoundariesForCurrentZoom(zoom, out xmin, out ymin, out xmax, out ymax);
		
		mOutOfBounds = false;
		
		if(lookAtPos.x < xmin)
		{
			if(bound)
			{
				lookAtPos.x = xmin;
			}
			else
			{
				mOutOfBounds = true;
			}
		}
		else if(lookAtPos.x > xmax)
		{
			if(bound)
			{
				lookAtPos.x = xmax;
			}
			else
			{
				mOutOfBounds = true;
			}
		}
		
		if(lookAtPos.z < ymin)
		{
			if(bound)
			{
				lookAtPos.z = ymin;
			}
			else
			{
				mOutOfBounds = true;
			}
		}
		else if(lookAtPos.z > ymax)
		{
			if(bound)
			{
				lookAtPos.z = ymax;
			}
			else
			{
				mOutOfBounds = true;
			}
		}
		
		Camera cam = mVisWorld.Camera;
		
		//Calculate the new camera position.
		Vector3 forward = cam.transform.forward;
		forward.Normalize();
		// Reversed forward points from the ground back to the camera.
		forward.Scale(new Vector3(-1.0f, -1.0f, -1.0f));
		Ray terrainRay = new Ray(lookAtPos, forward);
		mVisWorld.SetCameraPos(terrainRay.GetPoint(distanceCameraToTerrain));
	}

  /// <summary>
  /// Walks the list from the end so RemoveAt does not shift entries not yet checked.
  /// </summary>
  protected void RemoveOldVelocityEntries()
  {
    float currentTime = Time.realtimeSinceStartup;
    for(int i = mVelocityEntries.Count - 1; i >= 0; --i)
    {
      float deltaTime = currentTime - mVelocityEntries[i].Time;
      if(deltaTime > cGlideSetWindow)
      {
        mVelocityEntries.RemoveAt(i);
      }
    }
  }

	protected void InitializeLookAtPosBoundaries()
  {
    mMinZoomLookAtPosBoundaries.xMin = mVisWorld.CameraParams.MinZoomLookAtMin.x;
    mMinZoomLookAtPosBoundaries.yMin = mVisWorld.CameraParams.MinZoomLookAtMin.y;
    mMinZoomLookAtPosBoundaries.xMax = mVisWorld.CameraParams.MinZoomLookAtMax.x;
    mMinZoomLookAtPosBoundaries.yMax = mVisWorld.CameraParams.MinZoomLookAtMax.y;
    
    mMaxZoomLookAtPosBoundaries.xMin = mVisWorld.CameraParams.MaxZoomLookAtMin.x;
    mMaxZoomLookAtPosBoundaries.yMin = mVisWorld.CameraParams.MaxZoomLookAtMin.y;
    mMaxZoomLookAtPosBoundaries.xMax = mVisWorld.CameraParams.MaxZoomLookAtMax.x;
    mMaxZoomLookAtPosBoundaries.yMax = mVisWorld.CameraParams.MaxZoomLookAtMax.y;
	}
	
	/// <summary>
	/// Zoom is clamped to 0..1 and each edge is blended between the two rectangles, e.g. zoom 0.5,
	/// xMin -10 at zoom 0 and -20 at zoom 1 gives -15.
	/// </summary>
	public void CalcLookAtBoundariesForCurrentZoom(float zoom, out float xmin, out float ymin, out float xmax, out float ymax)
	{
		zoom = Mathf.Clamp(zoom, 0.0f, 1.0f);
		xmin = Mathf.Lerp(mMinZoomLookAtPosBoundaries.xMin, mMaxZoomLookAtPosBoundaries.xMin, zoom);
		ymin = Mathf.Lerp(mMinZoomLookAtPosBoundaries.yMin, mMaxZoomLookAtPosBoundaries.yMin, zoom);
		xmax = Mathf.Lerp(mMinZoomLookAtPosBoundaries.xMax, mMaxZoomLookAtPosBoundaries.xMax, zoom);
		ymax = Mathf.Lerp(mMinZoomLookAtPosBoundaries.yMax, mMaxZoomLookAtPosBoundaries.yMax, zoom);
	}
	
  /// <summary>
  /// Stops drag, glide, flight and both restores at once; touch ids, velocity and the UI tap flag
  /// are left unchanged.
  /// </summary>
  public void ClearMovementFlags()
  {
    mDragging = false;
    mGliding = false;
    mOutOfBounds = false;
    mZoomOutOfBounds = false;
    mFlyingEnabled = false;
    mFlyingName = string.Empty;
  }

  /// <summary>
  /// Scales a 160-dpi pixel size to the screen's dpi; Screen.dpi reports 0 when unknown, and then
  /// the size is returned unchanged.
  /// </summary>
  public static float ConvertPixelsToCurrentPPI(float pixelSize)
  {
    float currentPPI = Screen.dpi;
    if(currentPPI < FMath.Epsilon)
    {
      return pixelSize;
    }
      
    //This is a very rough guess, to account for non-Retina mobiles where the size is smaller.
    return pixelSize / 160.0f * currentPPI;
  }
}
