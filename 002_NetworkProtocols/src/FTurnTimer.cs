/*
 * Shows a countdown effect when the turn timer is on and at most 10 seconds remain: a blue prefab
 * when the controlling player has the turn, a red one otherwise. Each Update call attaches the
 * right node, sets the material's _Fill value and plays a countdown sound whenever the remaining
 * time drops past another whole second. When the timer should not show, Update detaches both
 * nodes.
 */
using System.Linq; 
using UnityEngine; 
 
 
public class FTurnTimer : FNode { 
	 
	public FTurnTimer(string name) : base(name) { 
		mTimerSelf = new FGameObjectNode("Prefabs/UI/FXHUDTurnTimerBlue"); 
		mTimerSelf.SetParent(this); 
		mTimerEnemy = new FGameObjectNode("Prefabs/UI/FXHUDTurnTimerRed"); 
		mTimerEnemy.SetParent(this); 
	} 
 
	protected FGameObjectNode mTimerSelf; 
	protected FGameObjectNode mTimerEnemy; 
 
	public Vector2 Size { 
		get { 
			return mSize; 
		} 
	} 
	protected Vector2 mSize = Vector2.zero; 
 
	public void Layout() { 
		// 48 wide and half the screen height; both prefabs share this size and are centred.
		mSize = new Vector2(48, (Futile.Screen.Height)  / 2f); 
		 
		mTimerSelf.DockInside(this, InnerDock.Center, mSize); 
		mTimerEnemy.DockInside(this, InnerDock.Center, mSize); 
	} 
	 
	public void SetFaction(int visFactionID) { 
	} 
 
	public void SetControlPlayer(FVisPlayer newPlayer, FVisPlayer oldPlayer) { 
	} 
 
	public void StartTurn(FVisPlayer oldTurnPlayer, FVisPlayer newTurnPlayer) { 
	} 
 
	public void Show(bool v) { 
		Visible = v; 
	} 
 
	/// <summary>
	/// Ceiling of the remaining seconds at the last throb; it starts at -1, so the first showing
	/// always resets it.
	/// </summary>
	protected int mLastTurnTimerThrob = -1; 
	 
	/// <summary>
	/// The timer appears at or below this many seconds, and this is also the divisor for the fill
	/// fraction.
	/// </summary>
	public static readonly Fix64 cTurnTimerForceTime = (Fix64)10;  
	 
	public void Update() { 
		if(FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) { 
			return; 
		} 
 
		Fix64 lTurnTime = FPageVisWorld.GetTurnTimeRemaining(); 
 
		bool lShow = false; 
		if(FApp.VisWorld.SimWorld.TurnTimerEnabled == true) { 
			if(lTurnTime <= cTurnTimerForceTime) { 
				lShow = true;  
			} 
		} 
 
		if(lShow == false) { 
			if(mTimerSelf.OnStage) { 
				mTimerSelf.Unparent(); 
			} 
			 
			if(mTimerEnemy.OnStage) { 
				mTimerEnemy.Unparent(); 
			} 
			 
			return; 
		} 
		 
		FGameObjectNode lTimer = mTimerSelf;  
		 
		if(FApp.VisWorld.TurnPlayerID != FApp.VisWorld.ControlPlayerID) { 
			lTimer = mTimerEnemy; 
		} 
 
		if(lTimer.OnStage == false) { 
			lTimer.SetParent(this); 
		 
			// The mark is raised only when the remaining time is above it, so reattaching within
			// one countdown does not replay throbs already played.
			if((Fix64)mLastTurnTimerThrob < lTurnTime) { 
				mLastTurnTimerThrob = Fix64.CeilToInt(lTurnTime); 
			} 
			 
			SetFillAmount(0); 
		} 
		 
		// Example: first shown at 9.5 s, the mark becomes 10. Below 9 s the check fires, sets the
		// fill to 1 - 9/10 = 0.1 from the ceiling 9 and moves the mark to 9, so the next throb
		// comes below 8 s.
		if(Fix64.FloorToInt(lTurnTime) < mLastTurnTimerThrob - 1) { 
			 
			Fix64 lPercent = Fix64.Ceiling(lTurnTime) / cTurnTimerForceTime; 
			// A negative time would push the fill above 1, so the fraction is clamped at 0.
			if(lPercent < Fix64.Zero) { 
				lPercent = Fix64.Zero; 
			} 
			 
			float lFill = Mathf.Min(1, (float)(Fix64.One - lPercent)); 
			SetFillAmount(lFill); 
			 
			mLastTurnTimerThrob = Fix64.CeilToInt(lTurnTime); 
 
			FApp.SoundManager.PlaySoundSet("UI.YourTurnCountdown"); 
		} 
	} 
	 
	protected void SetFillAmount(float v) { 
		if(FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) { 
			return; 
		} 
		 
		// Uses the same turn-player test as Update, so the fill goes to the prefab that is
		// actually shown.
		if(FApp.VisWorld.TurnPlayerID == FApp.VisWorld.ControlPlayerID) { 
			mTimerSelf.GameObj.SetMaterialFloatRecursive("_Fill", v); 
		} else { 
			mTimerEnemy.GameObj.SetMaterialFloatRecursive("_Fill", v); 
		} 
	} 
} 
