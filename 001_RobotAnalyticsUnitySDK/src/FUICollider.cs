using System;
using System.Collections.Generic;
using UnityEngine;

//somewhat like an NGUI collider on an FNode that you can receive Contains messages on
//and be given priority for clicks based on this
//also, processes clicks for an area
public class FUICollider : FNode, FSingleTouchableInterface
{
	protected Rect mCollider;
	protected Vector2 mAnchor;
	protected bool mWantAdditionalTouches;
	protected FUICollider mParentContainerCollider;

	protected event Action<FUICollider,FTouch> mSignalPress;
	protected event Action<FUICollider,FTouch> mSignalMove;
	protected event Action<FUICollider,FTouch> mSignalRelease;
	protected event Action<FUICollider, FTouch> mSignalCancel;
	protected event Action<FUICollider,FTouch> mSignalAdditionalTouch;
	
	//tooltip members
	public const float cTooltipPressDuration = 0.5f; //tooltip shows after this much time has passed with a press being held
	public const float cTooltipHoverDuration = 0.5f; //tooltip shows after mouse hovers over collider for this much time
	protected FUITooltip mTooltip;
	protected List<FUITooltipLine> mTooltipTextLines;
	protected bool mHovered; //is mouse over collider?  only used for tooltips 
	protected float mHoverDuration = 0f;
	protected bool mPressed; //pressed on the collider. only used for tooltips (on mobile)
	protected float mPressDuration = 0f;
	protected float mReleaseActivationDistance = float.MaxValue; //how far you can press and release before it counts as a cancel // set and forget
	protected int mTouchPriority = -1; //interface member for FSingleTouchableInterface
	protected OuterDock mTooltipDock = OuterDock.Top; //default dock position for the tooltip
	protected float mTooltipWidth = 400f;
	protected bool mTooltipEnabled = true;
	
	/// <summary>
	/// Starts as a zero-size, enabled, centre-anchored rect that swallows touches (PassThrough
	/// false). Data starts at -1.
	/// </summary>
	public FUICollider (string name = "", bool wantAdditionalTouches = false) : base () {
		if(!string.IsNullOrEmpty(name))
			this.Name = "Collider"+name;
		// Int literals pick the int overload, which also resets the anchor to (0.5, 0.5).
		this.SetSize(0,0);

		mWantAdditionalTouches = wantAdditionalTouches;

		//normal nodey stuff
		this.Data = -1;
		this.CircularCollision = false;
		this.Enabled = true;
		this.PassThrough = false;
	}
	
	public Rect ColliderRect { get { return mCollider;}}
	public Vector2 Anchor { 
		get { return mAnchor; }
		set
		{
			mAnchor = value;
			UpdatePosition();
		}
	}

	public bool WantAdditionalTouches 
	{
		get { return mWantAdditionalTouches; }
	}
	
	public override int TouchPriority 
	{ 
		get 
		{ 
			// A negative value means "unset", so the node depth decides priority. Assigning -1
			// restores that fallback.
			if(mTouchPriority < 0)
				return mDepth;
		
			return mTouchPriority;
		}
		set
		{
			mTouchPriority = value;
		}
	}

	public virtual FNode SingleTouchableNode { get {return this;}}
	
	public int Data { get; set; }

	public bool CircularCollision{ get; set; }

	public bool Enabled{ get; set; }

	public float ReleaseActivationDistance 
	{ 
		get 
		{
			return mReleaseActivationDistance; 
		}
		set
		{
			 mReleaseActivationDistance = value; 
		}
	}


	public string LogName
	{
		get { return "UICollider"+Name; }
	}
	
	public bool PassThrough { get; set; }
	
	public OuterDock TooltipDock 
	{
		get { return mTooltipDock; }
		set 
		{
			mTooltipDock = value; 
		}
	}
	public bool TooltipEnabled { get { return mTooltipEnabled; } set { mTooltipEnabled = value;} }

	/// <summary>
	/// Always returns true, so tooltips are driven by held presses and the hover branch in
	/// HandleTooltipUpdate is never taken.
	/// </summary>
	public bool OnMobile()
	{
		return true;
	}
	
	public void CancelPressForTooltip()
	{
		//don't want to cancel hover info
		if( OnMobile() )
			mPressed = false;
	}
	
	/// <summary>
	/// Lazy and idempotent: the tooltip and the line list are created once and reused after
	/// ClearTooltip.
	/// </summary>
	public void AllocateTooltip()
	{
		if(mTooltip == null)
			mTooltip = new FUITooltip(Name+".Tooltip");
		
		if(mTooltipTextLines == null)
			mTooltipTextLines = new List<FUITooltipLine>();
		
	}
	
	public void ClearTooltip()
	{
		
		// Does nothing if nothing was ever allocated. The tooltip object is detached, not
		// destroyed, so it can be reused.
		if(mTooltip != null && mTooltipTextLines != null)
		{	
			mTooltipTextLines.Clear();
			mTooltip.Unparent();
		}
		
	}
	
	public void AddCustomTooltipTextLine(FUITooltipLine line)
	{
		AllocateTooltip();

		mTooltipTextLines.Add(line);
		mTooltip.MarkDirtyRecursive();
	}
	
	public void AddTooltipTextLine(string locString, bool localize, Color color, HorizSide justifyX = HorizSide.CenterX)
	{
		AllocateTooltip();

		if(localize)
			mTooltipTextLines.Add (new FUITooltipLine(FLoc.GetString(locString), true, true, "DefaultStyleLight", 36f, color, justifyX));
		else
			mTooltipTextLines.Add (new FUITooltipLine(locString, true, true, "DefaultStyleLight", 36f, color, justifyX));

		mTooltip.MarkDirtyRecursive();
	}
	
	public void AddTooltipTextLine(string locString)
	{
		AllocateTooltip();

		mTooltipTextLines.Add (
			new FUITooltipLine(FLoc.GetString(locString), true, true, "DefaultStyleLight", 36f, FColorNames.Get("UITitle"), HorizSide.CenterX));

		mTooltip.MarkDirtyRecursive();
	}
	
	public void AddSmartTooltipLine(string locString)
	{		
		AllocateTooltip();

		Color color = FColorNames.Get("UIBody");
		
		// The first line gets the title colour and every later line the body colour, so add lines
		// in display order.
		if(mTooltipTextLines.Count <= 0)
			color = FColorNames.Get("UITitle"); //first line is themed as a title
		
		mTooltipTextLines.Add (
			new FUITooltipLine(FLoc.GetString(locString), true, true, "DefaultStyleLight", 36f, color, HorizSide.Left));
		
		mTooltip.MarkDirtyRecursive();
	}
	
	public void SetTooltipFlippedX(bool flipped)
	{
		AllocateTooltip();

		// A ScaleX of -1 mirrors the whole tooltip, text included, around its origin.
		if(flipped)
			mTooltip.ScaleX = -1;
		else
			mTooltip.ScaleX = 1;
		
		mTooltip.MarkDirtyRecursive();
	}
	
	private Vector2 GetTooltipOffset()
	{
		// Pushes the tooltip 20 units away from the side it docks to. Corner docks shift on both
		// axes. Any unlisted dock gets no offset.
		switch(mTooltipDock)
		{
		case OuterDock.Left:
		case OuterDock.LeftAlignBottom:
		case OuterDock.LeftAlignTop:		return new Vector2(-20f, 0f);

		case OuterDock.Right:
		case OuterDock.RightAlignBottom:
		case OuterDock.RightAlignTop:		return new Vector2(+20f, 0f);
			
		case OuterDock.Top:
		case OuterDock.TopAlignLeft:
		case OuterDock.TopAlignRight:		return new Vector2(0f, 20f);
            
		case OuterDock.Bottom:
		case OuterDock.BottomAlignLeft:
		case OuterDock.BottomAlignRight:	return new Vector2(0f, -20f);
            
		case OuterDock.TopLeft:				return new Vector2(-20f, 20f);
		case OuterDock.TopRight:			return new Vector2(20f, 20f);
		case OuterDock.BottomLeft:			return new Vector2(-20f, -20f);
		case OuterDock.BottomRight:		return new Vector2(20f, -20f);
		}		
		
		return Vector2.zero;
	}
	
	protected void HandleTooltipUpdate()
	{
		// Colliders that never had tooltip lines skip all timing work.
		if(mTooltip == null || mTooltipTextLines == null)
			return;
		
		bool showTooltip = false;
		
		if(!OnMobile() && !FStage.HackMouseHoverDisable)
		{
			string debug;
			mHovered = Futile.TouchManager.IsColliderTouchable(this, false, out debug ) == FTouchManager.eIsColliderTouchable.Yes;
			
			// Hover time restarts from zero on the first frame the pointer is not over the
			// collider.
			mHoverDuration = mHovered ? mHoverDuration + Time.deltaTime : 0f;
			
			showTooltip = mTooltipEnabled && mTooltipTextLines.Count > 0 && mHoverDuration >= cTooltipHoverDuration;
		}
		else
		{
			// Accumulates only while mPressed is true. At 60 fps, about 30 held frames reach the
			// 0.5 s threshold.
			mPressDuration = mPressed ? mPressDuration+Time.deltaTime : 0f;
			
			showTooltip = mTooltipEnabled && mTooltipTextLines.Count > 0 && mPressDuration >= cTooltipPressDuration;
		}
		
		// Runs every frame while the condition holds, so Show rebuilds the labels and re-docks
		// each frame.
		if(showTooltip)
		{
			mTooltip.SetParent(this);
			mTooltip.Show(mTooltipWidth, mTooltipTextLines);
			mTooltip.DockOutside(this, mTooltipDock, mTooltip.TooltipSize, GetTooltipOffset());
			mTooltip.MarkDirtyRecursive();
			
			mTooltip.SelfResizeExtents();


		}
		else
		{
			// Detaches the tooltip as soon as the press or hover ends or the lines are cleared.
			mTooltip.Unparent();
		}
	}
	
	//COLLIDER IMPLEMENTATION

	public FUICollider GetParentContainerCollider()
	{
		return mParentContainerCollider;
	}
	
	public void SetParentContainerCollider(FUICollider parentContainerCollider)
	{
		// Walks up the proposed chain. If this collider is already in it, the call is ignored so
		// no cycle forms. Passing null clears the parent.
		for(FUICollider p = parentContainerCollider; p != null; p=p.GetParentContainerCollider())
		{
			if(p == this)
				return;
		}
		
		mParentContainerCollider = parentContainerCollider;
	}

	public virtual void SetSize(float sizeX, float sizeY)
	{
		// Floors both values, e.g. 10.9 becomes 10 and -0.5 becomes -1.
		SetSize(Mathf.FloorToInt(sizeX), Mathf.FloorToInt(sizeY));
	}

	public virtual void SetSize(Vector2 size)
	{
		SetSize(size.x, size.y);
		
	}

	public virtual void SetSize(int sizeX, int sizeY)
	{
		mCollider.width = sizeX;
		mCollider.height = sizeY;
		
		// Every resize resets the anchor to the centre, so set Anchor after SetSize.
		mAnchor = new Vector2(0.5f,0.5f);
		
		UpdatePosition();
	}
	
	public virtual bool ContainsPoint(Vector2 point, FSingleTouchableInterface ignoreTouchable = null)
	{
		// A collider with a container parent only hits when the caller names that parent as
		// ignoreTouchable.
		if(mParentContainerCollider != null && ignoreTouchable != mParentContainerCollider)
			return false;
		
		Vector2 localPoint = GlobalToLocal(point);
		
		if (!CircularCollision) {
						return mCollider.Contains (localPoint);
				} else {
						Vector2 c = new Vector2(mCollider.xMin+mCollider.width/2.0f, mCollider.yMin+mCollider.height/2.0f);
				
						// Uses the larger half-extent as the radius. A 100x40 rect gives radius
						// 50, so the hit circle reaches past the rect vertically.
						float radius = mCollider.width/2.0f;
			
						if(mCollider.height/2.0f > radius)
						radius = mCollider.height/2.0f;
				
						float dist = (localPoint - c).sqrMagnitude;
						bool result = dist <= radius*radius;
			

						return result;
				}

	}

	protected virtual void UpdatePosition()
	{
		// Offsets the rect by the anchor. Width 100 with anchor x 0.5 gives x = -50, spanning
		// -50..50.
		mCollider.x = -mAnchor.x*mCollider.width;
		mCollider.y = -mAnchor.y*mCollider.height;
	}

	//inherited from FNode - we must add ourself to the singletouchmanager after we're added to the stage
	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage();
		
		Futile.TouchManager.AddSingleTouchTarget(this);
		Futile.Instance.AddSignalUpdate( new Action(HandleTooltipUpdate) );
	}

	//inherited from FNode - we must remove ourself from the singletouchmanager after we're removed from the stage
	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage();
	
		Futile.TouchManager.RemoveSingleTouchTarget(this);
		// Delegates compare equal by target and method, so a fresh Action still removes the one
		// added on stage entry.
		Futile.Instance.RemoveSignalUpdate( new Action(HandleTooltipUpdate) );
	}
	
	//called by FSingleTouchManager,
	//return true if you want to exclusively handle this touch from now on,
	//otherwise return false
	public virtual bool HandleSingleTouchBegan(FTouch touch, FSingleTouchableInterface ignoreTouchable = null)
	{
		if (!Enabled)
		{
			return false;
		}
		

		if (!ContainsPoint(touch.Position, ignoreTouchable))
		{
			return false;
		}
		

		// The press signal fires and the press timer arms even when PassThrough lets the touch
		// continue.
		if (mSignalPress != null)
		{
			mSignalPress(this, touch);
			
		}
		if( OnMobile() )
			mPressed = true;
		
		// Returning false keeps the touch from being claimed, so lower-priority targets can also
		// receive it.
		if (PassThrough)
		{
			return false;
		}
		else
		{
			return true;
		}


	}
	
	//called by FSingleTouchManager
	//just asking if you would handle this touch if it was presented to you
	public virtual bool CanHandleTouch(FTouch touch, FSingleTouchableInterface ignoreTouchable = null)
	{
		if (!Enabled)
		{
			return false;
		}
		
		if (!ContainsPoint(touch.Position, ignoreTouchable))
		{	
			return false;
		}
	
		return true;
	}
		
	//called by FSingleTouchManager
	public virtual void HandleSingleTouchMoved(FTouch touch)
	{

		if (mSignalMove != null)
		{
			mSignalMove(this, touch);
		}
	}

	//called by FSingleTouchManager
	public virtual void HandleSingleTouchEnded(FTouch touch)
	{
		//get position in local coords (like we would if we were checking for trigger)
		//just to see if we should cancel or trigger:
		
		Vector2 localPos = GlobalToLocal(touch.Position);
		float dist = RectExtensions.DistanceToPoint(ColliderRect,localPos);
		
		// With the default float.MaxValue every release counts. After AddSignalRelease, releases
		// 150 or more units from the rect become cancels.
		if(dist  < ReleaseActivationDistance)
		{
			if (mSignalRelease != null)
			{
				mSignalRelease (this, touch);
			}
		}
		else
		{
			if (mSignalCancel != null)
			{
				mSignalCancel (this, touch);
			}
		}
		
		// Clears the press after the signals fire, which stops the tooltip timer.
		if (OnMobile () )
						mPressed = false;
	}
	
	//called by FSingleTouchManager
	public virtual void HandleSingleTouchCanceled(FTouch touch)
	{
		if (mSignalCancel != null) {
			mSignalCancel (this, touch);
		}
		
		if( OnMobile() )
			mPressed = false;
	}


	public override void SelfResizeExtents() {
		// Replaces the rect with the computed extents, ignoring the anchor. A later SetSize or
		// Anchor change recomputes the rect from the anchor.
		if(HasConstraints() && CalculateExtents()){
			Rect c = GetExtentsForSelfResizeOverload();
			mCollider.Set(c.xMin,c.yMin, c.width, c.height);
		}
	}
	
	public void HandleAdditionalTouch(FTouch touch)
	{
		if(mSignalAdditionalTouch != null)
			mSignalAdditionalTouch(this, touch);
	}

	public void AddSignalPress(Action<FUICollider,FTouch> d)
	{
		mSignalPress -= d;	// These serve to clear out duplicates to avoid multiple subscriptions
		mSignalPress += d;
	}
	
	public void AddSignalMove(Action<FUICollider,FTouch> d)
	{
		mSignalMove -= d;
		mSignalMove += d;
	}
	
	public void AddSignalRelease(Action<FUICollider,FTouch> d)
	{
		mSignalRelease -= d;
		mSignalRelease += d;
		// Runs on every call, overriding any ReleaseActivationDistance set earlier. Set a custom
		// value after adding release handlers.
		mReleaseActivationDistance = 150f; //hack here to make release easier to trigger, mostly for mobile
	}
	
	public void AddSignalCancel(Action<FUICollider, FTouch> d)
	{
		mSignalCancel -= d;
		mSignalCancel += d;
	}
	
	public void AddSignalAdditionalTouch(Action<FUICollider,FTouch> d)
	{
		mSignalAdditionalTouch -= d;
		mSignalAdditionalTouch += d;
	}
	
	public void RemoveSignalPress(Action<FUICollider,FTouch> d)
	{
		mSignalPress -= d;
	}
	
	public void RemoveSignalMove(Action<FUICollider,FTouch> d)
	{
		mSignalMove -= d;
	}
	
	public void RemoveSignalRelease(Action<FUICollider,FTouch> d)
	{
		mSignalRelease -= d;
	}
	
	public void RemoveSignalCancel(Action<FUICollider, FTouch> d)
	{
		mSignalCancel -= d;
	}
	
	public void RemoveSignalAdditionalTouch(Action<FUICollider,FTouch> d)
	{
		mSignalAdditionalTouch -= d;
	}
}
