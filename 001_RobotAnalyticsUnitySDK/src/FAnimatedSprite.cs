using System;
using UnityEngine;

public class FAnimatedSprite : FSlicedSprite
{
	//current time
	protected float mTime;
	
	//animation in use
	protected FSpriteAnim mAnim;
	
	/// <summary>
	/// Leaves mAnim null, so updates do nothing until Anim or SetAnim is used.
	/// </summary>
	protected FAnimatedSprite()
	{
	}
	
	public FAnimatedSprite(string animName, float startTime = 0.0f, float borderLeft = -1.0f, 
			float borderTop = -1.0f, float borderRight = -1.0f, float borderBottom = -1.0f)
	{
		SetAnim(animName, startTime, borderLeft, borderTop, borderRight, borderBottom);
	}
	
	public FSpriteAnim Anim { 
		get { return mAnim;} 
		set { 
			mAnim = value; 
			HandleElementChanged(); 
		} 
	}
	
	public void SetAnim(string animName, float startTime = 0.0f, float borderLeft = -1.0f, 
			float borderTop = -1.0f, float borderRight = -1.0f, float borderBottom = -1.0f)
	{
		mAnim = Futile.SpriteAnimManager.GetAnim(animName);
		
		// For an unknown name mAnim becomes null. The current sprite and mTime are left unchanged.
		if(mAnim != null)
		{
			mTime = startTime;
			FSpriteAnimFrame frame = mAnim.GetFrameForTime(mTime);
			
			SetSprite(frame.Element, borderLeft, borderTop, borderRight, borderBottom);
		}
	}
	
	protected float mLastUpdateTime = -1;
	
	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
		Futile.Instance.AddSignalUpdate (this.HandleUpdate);
	}
	
	protected override void HandleUpdate ()
	{
		float now = Time.time;//we use time here because its the only robust way we have to tell the actual elapsed time between frames
		// although Time.time has the soft unity limit of 99999, it will rollover to zero past that which will yield negative deltas
		// if it becomes a problem there are ways around it - use Debug.Log (DateTime.Now) for instance
		
		if (mLastUpdateTime >= 0 ) {
			float dt = now - mLastUpdateTime;
			mTime += dt;
		}
		mLastUpdateTime = now;
		
		if(mAnim != null)
		{
		
			//cache the current anim sequence frame info
			FSpriteAnimFrame frame = mAnim.GetFrameForTime(mTime);
		
			//see if we changed sprites...
			if(frame.Element != mElement)
			{
				SetSprite(frame.Element, mBorderLeft, mBorderTop, mBorderRight, mBorderBottom);
			}
		}
		
		base.HandleUpdate();
	}
}
