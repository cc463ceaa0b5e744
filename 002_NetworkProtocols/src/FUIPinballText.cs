/*
 * Displays an integer that counts toward a goal frame by frame. SetNumber stores the goal and a
 * constant velocity that covers the gap in the given length. HandleUpdate advances a float value
 * and rounds it toward the goal by mode, and Stop snaps to the goal once it is reached or passed.
 * SyncNumber rewrites the label text only when the integer or the format has changed. Finish or an
 * immediate SetNumber jump straight to the goal.
 */
using UnityEngine;

public class FUIPinballText : FLabel
{
    public enum Modes
    {
        None,
        Pause,
		Up,
		Down
	}
		
		///////////////////////////////////////////////////////////////////////
		// Instance variables
		///////////////////////////////////////////////////////////////////////
		
		protected float mRealNumber;
    public	float MinimumVelocityUp = 10.0f, MinimumVelocityDown = -10.0f;
    /// <summary>
    /// When set, values above 1,000,000 show in millions with three decimals; for example, 2500000
    /// shows as 2.500M.
    /// </summary>
    public bool TruncateHighValue = false;
    
    protected	int				mNumber;
    protected	int				mGoal;
    protected	float			mVelocity;
    protected	float			mTimeTaken;
    protected	string			mFormatString;
    protected	bool			mFormatStringDirty;
    
    public FUIPinballText(string name, string fontName, string text, float pointSize) : base(name, fontName, text, pointSize, true)
    {
        InitPinball();
    }

    public FUIPinballText(string fontName, string text, float pointSize) : base(fontName, text, pointSize, true)
    {
        InitPinball();
    }

    ///////////////////////////////////////////////////////////////////////
	// Properties
	///////////////////////////////////////////////////////////////////////
	
	public Modes Mode {get;set;}
	
	public int Number
	{
		get {return mNumber;}
	}
	
	public int Goal
	{
		get {return mGoal;}
	}
	
	public bool Done
	{
		get {return this.Mode == Modes.None;}
	}
	
	public bool Paused {get;set;}
	
	public string FormatString
            {
		get {return mFormatString;}
		set 
        {
			mFormatString = value;
			mFormatStringDirty = true;
		}
	}
	
	///////////////////////////////////////////////////////////////////////
	// Methods (protected)
	///////////////////////////////////////////////////////////////////////
	
	protected void InitPinball()
	{
		
		mNumber = 0;
		mGoal = 0;
		mRealNumber = 0;
		Paused = false;
		this.Text = "0";
		mFormatString = "{0:0}";
		mFormatStringDirty = false;
		
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		if (this.Mode == Modes.None)
		{
			return;
		}
		
		if (Paused)
		{
			return;
		}
		
        mTimeTaken += Time.deltaTime;
		
		// For example, SetNumber(100, 2) from 0 gives a velocity of 50 per second. A 0.016s frame
		// adds 0.8, and Up mode's ceiling shows 1 at once.
		float velocityThisFrame = mVelocity * Time.deltaTime;
		
		mRealNumber += velocityThisFrame;

		
		int oldNumber = mNumber;
		
		if (this.Mode == Modes.Up)
		{
			mNumber = (int)Mathf.Ceil(mRealNumber);
			

			
			if (mNumber >= mGoal)
			{
                Stop();
            }
		}
		else
		{
			// Down mode floors, so the display also moves on the first frame. Reaching or passing
			// the goal snaps to it through Stop.
			mNumber = (int)Mathf.Floor(mRealNumber);

			if (mNumber <= mGoal)
			{
                Stop();
            }
		}
		

		SyncNumber(oldNumber);
	}

	protected void SyncNumber(int oldNumber)
	{
		// Text is rebuilt only when the value changes or after FormatString was set.
		if (   mNumber != oldNumber
		    || mFormatStringDirty)
		   
		{
			mFormatStringDirty = false;
			
			// The check is strict, so exactly 1,000,000 is not truncated.
			if (this.TruncateHighValue && mNumber > 1000000)
			{
				Text = string.Format("{0:0.000}", mNumber / 1000000.0f) + "M";
			}
			else if (FormatString != null && FormatString.Length > 0)
			{
				Text = FLoc.FormatRaw(FormatString, mNumber);
			}
			else
			{
				Text = "" + mNumber;
			}
		}
	}

	protected void Stop()
	{
        Mode = Modes.None;
		mVelocity = 0;
		// Snapping both values to the goal keeps the last frame's overshoot out of the display.
		mNumber = mGoal;
		mRealNumber = mNumber;
	}
	
	///////////////////////////////////////////////////////////////////////
	// Instance methods (public)
	///////////////////////////////////////////////////////////////////////
	
	public void AddNumber(int number, float length = 1.0f, bool immediate = false, string soundSet = "")
	{
		// Adds to the goal rather than the shown number, so two quick AddNumber(10) calls from 0
		// aim at 20 even mid-count.
		SetNumber(number + mGoal, length, immediate, soundSet);
	}
	
	public void SetNumber(int n, float length = 1.0f, bool immediate = false, string soundSet = "")
	{
		// handle instant mode
		if (immediate || Mathf.Abs(length) < FMath.Epsilon
		    ||	(mFormatStringDirty && n == mNumber))
		    
		{
			// The instant path covers immediate, a near-zero length (which keeps the division
			// below from running) and a text refresh when only the format changed.
			int oldNumber = mNumber;
			mGoal = n;
			Stop();
			SyncNumber(oldNumber);
		}
		else
		{
			Modes oldMode = this.Mode;
			mGoal = n;
			if (mGoal > mNumber)
			{
				this.Mode = Modes.Up;
				
				if (!string.IsNullOrEmpty(soundSet))
				{
					FApp.SoundManager.PlaySoundSet(soundSet);
				}
			}
			else if (mGoal < mNumber)
			{
				this.Mode = Modes.Down;
				
				if (!string.IsNullOrEmpty(soundSet))
				{
					FApp.SoundManager.PlaySoundSet(soundSet);
				}
			}
			else
			{
				this.Mode = Modes.None;
			}
			switch (this.Mode)
			{
			case Modes.None:

				mVelocity = 0;
				
				break;
			case Modes.Up:
			case Modes.Down:
				
				// The timer restarts only when the direction changes; retargeting in the same
				// direction keeps it running.
				if (this.Mode != oldMode)
				{
					mTimeTaken = 0.0f;
				}
				

				// Velocity is recomputed from the number currently shown, so a mid-count retarget
				// still arrives in length seconds; for example, 40 to 100 over 1s gives 60 per
				// second.
				mVelocity = ((float)(mGoal - mNumber)) / length;

			
				break;
			}
		} 
	}
	
	public void Finish()
	{
		int oldNumber = mNumber;
		Stop();
		SyncNumber(oldNumber);
	}

}
