using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A struct containing information about a certain touch.  This is what gets sent to touch events.
/// </summary>
public struct FTouch
{
    /// <summary>
    /// The identifier for the touch so you can tell one apart from another.
    /// </summary>
    public int FingerId;

    /// <summary>
    /// The identifier for the mouse button, if any.
    /// </summary>
    public int ButtonID;
    /// <summary>
    /// Where the touch is located on the screen, after scaling and adjusting for views smaller than the full screen.  This one is usually what you want!
    /// </summary>
    public Vector2 Position;

    /// <summary>
    /// Where the touch is located on the screen in actual screen pixels.
    /// </summary>
    public Vector2 RawPosition;

    /// <summary>
    /// The number of taps, for example for a double tap it would be 2, whereas for a triple tap it would be 3.
    /// </summary>
    public int TapCount;

    /// <summary>
    /// Which phase of the touch this is (began, moving, ended, or canceled)
    /// </summary>
    public TouchPhase Phase;

    /// <summary>
    /// Builds a touch from an IMGUI mouse event. The Y axis is flipped because IMGUI measures from
    /// the top of the screen.
    /// </summary>
    public FTouch(Event e)
    {
        float touchScale = 1f / Futile.DisplayScale;

        float offsetX = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
        float offsetY = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;

        Vector3 mousePos = new Vector3(e.mousePosition.x, Screen.height - e.mousePosition.y, 0);

        // Shifts by the screen origin, then divides by the display scale, to match the coordinates
        // of real touches.
        Position = new Vector2((mousePos.x + offsetX) * touchScale, (mousePos.y + offsetY) * touchScale);
        RawPosition = mousePos;
        FingerId = 0; //no fingers in mouse world
        ButtonID = e.button;
        TapCount = 1;

        switch (e.type)
        {
            case EventType.MouseDown:
                Phase = TouchPhase.Began;
                break;

            case EventType.MouseUp:
                Phase = TouchPhase.Ended;
                break;

            case EventType.MouseDrag:        //triggers while being pressed
                Phase = TouchPhase.Moved;
                break;

            default:
                // Any other mouse event is reported as movement.
                Phase = TouchPhase.Moved;
                break;
        }
        
    }
    public override string ToString()
    {
        return "finger="+FingerId +", Button="+ButtonID+", phase="+Phase+", Position="+Position+", RawPos="+RawPosition+", TC="+TapCount;
    }
}

/// <summary>
/// This class manages touches being sent around.
/// </summary>
public class FTouchManager
{
    public enum eIsColliderTouchable
    {
        No_Null,
        No_MouseNotPresent,
        No_NotEnabled,
        No_NotContainsPoint,
        No_BlockingColliderContainsPoint,
        No_NotInTouchablesList,

        Yes,
    }
    public static bool ShouldMouseEmulateTouch = true; // Pretend a held down mouse means there are finger touchs. (For testing UI with a mouse on a desktop.) 
    private FSingleTouchableInterface mTheSingleTouchable;

    public delegate void DoGetTouchPriorityList(List<FSingleTouchableInterface> list);
    public DoGetTouchPriorityList OnGetPriorityList;

    /// <summary>
    /// The list of FSingleTouchableInterfaces which can respond to finger 0 single touches.
    /// </summary>
    private List<FSingleTouchableInterface> mSingleTouchables = new List<FSingleTouchableInterface>();

    private bool mUpdating;
    private bool mNeedsPrioritySort;
    private List<FSingleTouchableInterface> mSingleTouchablesToAdd = new List<FSingleTouchableInterface>();
    private List<FSingleTouchableInterface> mSingleTouchablesToRemove = new List<FSingleTouchableInterface>();

    private List<FSingleTouchableInterface> mSingleTouchablesNew = new List<FSingleTouchableInterface>();
    private List<FTouch> mPendingTouches = new List<FTouch>();
   
    public FTouchManager()
    {
        Input.multiTouchEnabled = true;
        // Overrides the default of true on devices, where the engine's mouse follows each touch and
        // would feed it twice; the editor and desktop builds keep the mouse emulation.
#if !UNITY_EDITOR && !UNITY_STANDALONE
        FTouchManager.ShouldMouseEmulateTouch = false;
#endif
    }

    private event Action<FTouch> mSingleTouchEndedAction;
    /// <summary>
    /// Adds a function to be called when a single touch has ended.
    /// </summary>
    /// <param name="action">The function to add</param>
    public void AddSingleTouchEndedAction(Action<FTouch> action)
    {
        mSingleTouchEndedAction -= action;
        mSingleTouchEndedAction += action;
    }
    /// <summary>
    /// Removes a function from the list to call when a single touch has ended.
    /// </summary>
    /// <param name="action">The function to remove</param>
    public void RemoveSingleTouchEndedAction(Action<FTouch> action)
    {
        mSingleTouchEndedAction -= action;
    }
    /// <summary>
    /// The singleTouchable that is currently handling a single touch on finger 0.
    /// </summary>
    public FSingleTouchableInterface TheSingleTouchable
    {
        get
        {
            return mTheSingleTouchable;
        }
        set
        {
           mTheSingleTouchable = value;
        }
    }

    /// <summary>
    /// Checks if there is an available TheSingleTouchable.
    /// </summary>
    public bool DoesTheSingleTouchableExist()
    {
        return !(mTheSingleTouchable == null);
    }
    /// <summary>
    /// Removes TheSingleTouchable from the list, usually after a touch has been completed.
    /// </summary>
    public void ClearSingleTouchable()
    {
        mTheSingleTouchable = null;
    }
    protected FTouch CreateMouseTouch(int buttonID, float offsetX, float offsetY, float touchScale)
    {
        FTouch touch;
        touch = new FTouch();

        Vector3 mousePos = FUtil.mousePosition;
        touch.Position = new Vector2((mousePos.x + offsetX) * touchScale, (mousePos.y + offsetY) * touchScale);
        touch.RawPosition = FUtil.mousePosition;
        touch.FingerId = 0; //fake fingers for mouse world
        touch.ButtonID = buttonID;
        touch.TapCount = 1;
        return touch;
    }

    public bool IsOverUnityGUI(int buttonID)
    {
        if (EventSystem.current == null) 
            return false;
        if (EventSystem.current.IsPointerOverGameObject())
            return true;
        if (EventSystem.current.IsPointerOverGameObject(buttonID))
            return true;

        return false;
    }
    /// <summary>
    /// Updates the list of finger 0 single touches, informing their singleTouchables of any touch events to fire. (for finger 0 only)
    /// </summary>
    public void Update()
    {
        // While this flag is set, Add and Remove calls are queued, so the touchables list is not
        // changed during dispatch.
        mUpdating = true; 
        
        if(OnGetPriorityList != null)
        {
            OnGetPriorityList(mSingleTouchablesNew);
        }
        if(mNeedsPrioritySort)
        {
            UpdatePrioritySorting();
        }
        
        float touchScale = 1f / Futile.DisplayScale;

        float offsetX = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
        float offsetY = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;
        List<FTouch> touchList = new List<FTouch>();

        if (ShouldMouseEmulateTouch)
        {
            if(FConfigCore.EventBasedMouse)
            {
                foreach(var ele in mPendingTouches)
                {
                    touchList.Add(ele);
                }
                mPendingTouches.Clear();
            }
            else
            {
                //handle setting the initial touch
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
                {
                    // When several buttons change in the same frame, only the lowest-numbered one
                    // produces a touch.
                    int mouseButtonDown = Input.GetMouseButtonDown(0) ? 0 : (Input.GetMouseButtonDown(1) ? 1 : 2);

                    if (IsOverUnityGUI(mouseButtonDown) == false)
                    {
                        FTouch touch = CreateMouseTouch(mouseButtonDown, offsetX, offsetY, touchScale);
                        touch.Phase = TouchPhase.Began;
                        touchList.Add(touch);
                    }
                }

                if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
                {
                    int mouseButtonUp = Input.GetMouseButtonUp(0) ? 0 : (Input.GetMouseButtonUp(1) ? 1 : 2);

                    if (IsOverUnityGUI(mouseButtonUp) == false)
                    {
                        FTouch touch = CreateMouseTouch(mouseButtonUp, offsetX, offsetY, touchScale);
                        touch.Phase = TouchPhase.Ended;
                        touchList.Add(touch);
                    }
                }

                // Sends a Moved touch on every frame a button is held, including the frame it went
                // down.
                if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
                {
                    int mouseButton = Input.GetMouseButton(0) ? 0 : (Input.GetMouseButton(1) ? 1 : 2);

                    if (IsOverUnityGUI(mouseButton) == false)
                    {
                        FTouch touch = CreateMouseTouch(mouseButton, offsetX, offsetY, touchScale);
                        touch.Phase = TouchPhase.Moved;
                        touchList.Add(touch);
                    }
                }
            }
        }
        
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);

            FTouch ftouch;
            ftouch = new FTouch();
            ftouch.FingerId = t.fingerId;
            ftouch.ButtonID = -1;
            ftouch.Phase = t.phase;
            ftouch.RawPosition = t.position;
            ftouch.Position = new Vector2((t.position.x + offsetX) * touchScale, (t.position.y + offsetY) * touchScale);
            ftouch.TapCount = t.tapCount;

            touchList.Add(ftouch);
        }

        for (int i = 0; i < touchList.Count; i ++)
        {
            FTouch touch = touchList[i];
            ProcessSingleTouch(touch);
        }

        // Removals are applied before additions, which matches the cancelling done in
        // AddSingleTouchTarget and RemoveSingleTouchTarget.
        for(int i=0; i<mSingleTouchablesToRemove.Count; ++i)
        {
            mSingleTouchables.Remove(mSingleTouchablesToRemove[i]);
        }
        for(int i=0; i<mSingleTouchablesToAdd.Count; ++i)
        {
            if(!mSingleTouchables.Contains(mSingleTouchablesToAdd[i]))
            {
                mSingleTouchables.Add(mSingleTouchablesToAdd[i]);
            }
        }
        mSingleTouchablesToRemove.Clear();
        mSingleTouchablesToAdd.Clear();
        mUpdating = false;
    }

    public void HandleDepthChange()
    {
        mNeedsPrioritySort = true;
    }
    /// <summary>
    /// Sorts in descending order, so the highest TouchPriority gets the first chance to claim a
    /// touch.
    /// </summary>
    static private int PriorityComparison(FSingleTouchableInterface a, FSingleTouchableInterface b)
    {
        // We want descending order, so we sort with b earlier.
        return b.TouchPriority-a.TouchPriority;
    }
    private void UpdatePrioritySorting()
    {
        mNeedsPrioritySort = false;
        mSingleTouchables.Sort(PriorityComparison);
    }
    /// <summary>
    /// Adds a singleTouchable to the finger 0 single singleTouchables list, which makes it eligible to respond to single touches.
    /// </summary>
    /// <param name="touchable">The singleTouchable to add.</param>
    public void AddSingleTouchTarget(FSingleTouchableInterface touchable)
    {
        // Registration only matters for the old manager; the new path gets its candidates from
        // OnGetPriorityList instead.
        if (FConfigCore.OldTouchManager == false)
            return;
        if (mUpdating) // adding this with an iterator can cause issues so we delay processing until we're done updating.
        {
            if(!mSingleTouchablesToAdd.Contains(touchable))
            {
                // Adding during an update cancels any removal queued for the same touchable, so
                // the last call wins.
                int tryToRemove = mSingleTouchablesToRemove.IndexOf(touchable);
                if(tryToRemove != -1)
                {
                    mSingleTouchablesToRemove.RemoveAt(tryToRemove);
                }
                mSingleTouchablesToAdd.Add(touchable);
            }
        }
        else if(!mSingleTouchables.Contains(touchable))
        {
            mSingleTouchables.Add(touchable);
        }
        mNeedsPrioritySort = true;
    }
    
    /// <summary>
    /// Removes a singleTouchable from the finger 0 single singleTouchables list, which means it won't be eligible to receive single touch events any more.
    /// </summary>
    /// <param name="touchable">The singleTouchable to remove.</param>
    public void RemoveSingleTouchTarget(FSingleTouchableInterface touchable)
    {
        if (FConfigCore.OldTouchManager == false)
            return;
        if(mUpdating) // removing this with an iterator can cause issues so we delay processing until we're done updating.
        {
            if(!mSingleTouchablesToRemove.Contains(touchable))
            {
                // Removing during an update cancels any queued addition of the same touchable, so
                // the last call wins.
                int tryToRemove = mSingleTouchablesToAdd.IndexOf(touchable);
                if(tryToRemove != -1)
                {
                    mSingleTouchablesToAdd.RemoveAt(tryToRemove);
                }
                mSingleTouchablesToRemove.Add(touchable);
            }
        }
        else
        {
            mSingleTouchables.Remove(touchable);
        }
    }

    /// <summary>
    /// Only finger 0 can start or own a single touch; other fingers go to the current owner only
    /// when it asks for additional touches.
    /// </summary>
    public FSingleTouchableInterface ProcessSingleTouch(FTouch touch, FSingleTouchableInterface ignoreTouchable=null, FNode onlyForParent=null, bool setSingleTouchable = true)
    {
        if (touch.FingerId != 0) 
        {
            if (mTheSingleTouchable != null && mTheSingleTouchable.WantAdditionalTouches)
            {
                mTheSingleTouchable.HandleAdditionalTouch(touch);
                return mTheSingleTouchable;
            }

            return null; //only process TheSingleTouchable on other fingers
        }

        if (touch.Phase == TouchPhase.Began)
        {
            if(FConfigCore.OldTouchManager == false)
            {
                if(OnGetPriorityList != null)
                {
                    // The priority list is rebuilt for every Began touch and cleared afterwards,
                    // so it is only filled while a touch begins.
                    OnGetPriorityList(mSingleTouchablesNew);
                }
                for (int i = 0; i < mSingleTouchablesNew.Count; i ++) 
                {
                    FSingleTouchableInterface aSingleTouchable = mSingleTouchablesNew[i];

                    if(aSingleTouchable == null)
                    {
                        continue;
                    }
                    
                    if(aSingleTouchable == ignoreTouchable)
                    {
                        continue; //don't bother with test if this is being ignored
                    }
                    if(onlyForParent != null)
                    {
                        if(aSingleTouchable.SingleTouchableNode == null)
                        {
                            continue;
                        }
                        bool foundIt = aSingleTouchable.SingleTouchableNode.HasParentInHierarchy(onlyForParent);
                        if(!foundIt)
                        {
                            continue;
                        }
                    }
                    // The first candidate in list order that accepts the touch claims it, and
                    // later candidates are never asked.
                    if (aSingleTouchable.HandleSingleTouchBegan(touch, ignoreTouchable))
                    {
                        if(setSingleTouchable)
                        {
                            mTheSingleTouchable = aSingleTouchable;
                        }

                        mSingleTouchablesNew.Clear();
                        return aSingleTouchable;
                    }
                }
                mSingleTouchablesNew.Clear();
            }
            else
            {
                for (int i = 0; i < mSingleTouchables.Count; i ++) //go through our list
                {
                    FSingleTouchableInterface aSingleTouchable = mSingleTouchables[i];

                    if(ignoreTouchable != null && aSingleTouchable == ignoreTouchable)
                    {
                        continue; //don't bother with test if this is being ignored
                    }
                    if(onlyForParent != null)
                    {
                        if(aSingleTouchable.SingleTouchableNode == null)
                        {
                            continue;
                        }
                        bool foundIt = aSingleTouchable.SingleTouchableNode.HasParentInHierarchy(onlyForParent);
                        if(!foundIt)
                        {
                            continue;
                        }
                    }
                    if (aSingleTouchable.HandleSingleTouchBegan(touch, ignoreTouchable))
                    {
                        if(setSingleTouchable)
                        {
                            mTheSingleTouchable = aSingleTouchable; //make it TheSingleTouchable if it handled its touchBegan correctly
                        }

                        return aSingleTouchable;
                    }
                }
            }
        }
        else if (touch.Phase == TouchPhase.Ended)
        {               
            if(mTheSingleTouchable != null && mTheSingleTouchable != ignoreTouchable)
            { 
                mTheSingleTouchable.HandleSingleTouchEnded(touch); //tell TheSingleTouchable about the ended touch
                if (mSingleTouchEndedAction != null)
                {
                    mSingleTouchEndedAction(touch);
                }
            }

            // An ended touch always releases ownership, even when the owner was the ignored
            // touchable.
            mTheSingleTouchable = null;

        }
        else if (touch.Phase == TouchPhase.Canceled)
        {
            if(mTheSingleTouchable != null && mTheSingleTouchable != ignoreTouchable)
            {
                mTheSingleTouchable.HandleSingleTouchCanceled(touch); //tell TheSingleTouchable about the canceled touch
                if (mSingleTouchEndedAction != null)
                {
                    mSingleTouchEndedAction(touch);
                }
            }

            mTheSingleTouchable = null;
        }
        else
        {
            if(mTheSingleTouchable != null && mTheSingleTouchable != ignoreTouchable)
            {
                mTheSingleTouchable.HandleSingleTouchMoved(touch); //tell TheSingleTouchable about the moved touch
            }
        }
        return mTheSingleTouchable;
    }

    /// <summary>
    ///  Determines with a collider that resides on the FStage should be able to process a touch.  This accounts for FSingleTouchableInterface that may not be managed by FUiTouchManager
    /// </summary>
    public eIsColliderTouchable IsColliderTouchable(FUICollider collider, bool childrenCanBlock, out string blockingColliderName)
    {
        blockingColliderName = string.Empty;
        if (collider == null)
        {
            return eIsColliderTouchable.No_Null;
        }
        if (Input.mousePresent == false)
        {
            return eIsColliderTouchable.No_MouseNotPresent;
        }
        if (collider.Enabled == false)
        {
            return eIsColliderTouchable.No_NotEnabled;
        }
        Vector2 mousePos = Futile.GetMousePosition();
        if (collider.ContainsPoint(mousePos) == false)
        {
            return eIsColliderTouchable.No_NotContainsPoint;
        }

        // Walks the priority list front to back: reaching this collider before any enabled,
        // non-pass-through collider that contains the point means it is on top.
        for (int i = 0, count = mSingleTouchablesNew.Count; i < count; ++i)
        {
            FUICollider other = mSingleTouchablesNew[i] as FUICollider;
            if (other == null) continue;
            if (other == collider)
            {
                return eIsColliderTouchable.Yes;
            }

            if (other.Enabled == false) continue;
            if (other.PassThrough) continue;
            bool contains = other.ContainsPoint(mousePos);
            if (contains)
            {
                // Unless children may block, colliders nested under this collider's parent do not
                // count as blockers.
                if (!childrenCanBlock && other.HasParentInHierarchy(collider.Parent))
                {
                    continue;
                }

                blockingColliderName = other.LogName ?? string.Empty;
                return eIsColliderTouchable.No_BlockingColliderContainsPoint;
            }
        }
        // Reached when the collider is absent from mSingleTouchablesNew, which is empty outside a
        // Began dispatch.
        return eIsColliderTouchable.No_NotInTouchablesList;
    }

    public void ProcessEvent(Event e)
    {
        // Mouse events are only queued here; Update drains them on its next call.
        if(FConfigCore.EventBasedMouse && Event.current.isMouse)
        {
            if(e.type == EventType.MouseEnterWindow || e.type == EventType.MouseLeaveWindow)
            {
                return;
            }
            var touch = new FTouch(e);
            mPendingTouches.Add(touch);
        }
    }
}
