/*
 * Provides a base page for the Futile UI: a node that, while on stage, runs an update hook, can
 * slide, fade or scale a child dialog in and out with Go tweens, animates black letterbox bars at
 * the top and bottom, and shows one tappable popup card at a time. The constructor builds the bars
 * unparented and a disabled full-screen collider parented to the page. AddLetterboxBars or
 * AnimateLetterboxBars attach the bars, and LayoutPage sizes them. Subclasses drive transitions
 * through the protected TransitionIn and TransitionOut overloads, and a finished out-transition
 * removes the page from FApp.HUD. Leaving the stage unhooks the update and hides any popup card.
 */
using UnityEngine;

public class FUIPage : FNode
{
	///////////////////////////////////////////////////////////////////////
	// Letterbox Transition Constants
	///////////////////////////////////////////////////////////////////////

	public const float cLetterboxAnimTime = 0.350f;

	///////////////////////////////////////////////////////////////////////
	// Class variables
	///////////////////////////////////////////////////////////////////////

	public enum TransitionStyles
	{
		/// <summary>
		/// None matches no case in the transition switches, so TransitionIn and TransitionOut start
		/// no tween for it and no completion callback runs.
		/// </summary>
		None,
		Fade,
		Left,
		Right,
		Top,
		Bottom,
		Position,
		FadePosition,
		Scale,
		ScalePosition,
	}

	///////////////////////////////////////////////////////////////////////
	// Instance variables
	///////////////////////////////////////////////////////////////////////

	protected bool mHandlingResize = false;

	/// <summary>
	/// Top bar container; LayoutPage stretches the collider and black sprite under it to fill it.
	/// Both bars stay unparented until AddLetterboxBars or AnimateLetterboxBars attaches them.
	/// </summary>
	protected FNode 			mLetterboxTopBar;
	protected FUICollider 		mLetterboxTopBarCollider;
	protected FSprite 			mLetterBoxTopBarBackground;

	protected FNode 			mLetterboxBottomBar;
	protected FUICollider 		mLetterboxBottomBarCollider;
	protected FSprite 			mLetterboxBottomBarBackground;

	protected bool 				mDoTransition = true;

	/// <summary>
	/// The card shown by ShowPopupCard. While it is non-null, ShowPopupCard refuses to show another
	/// until HidePopupCard clears it.
	/// </summary>
	protected FVisCard 			mPagePopupCard;	
	/// <summary>
	/// Full-screen collider that ShowPopupCard enables and moves to top, so a release anywhere on
	/// the page hides the card.
	/// </summary>
	protected FUICollider 		mPopupCardCollider;

	protected int 				mPageDepth = 0;

	/// <summary>
	/// When true, SetPageDepth stores 999 instead of the requested depth.
	/// </summary>
	protected bool 				mHackDepth = false;

	/// <summary>
	/// Optional per-frame callback, run after the base update while the page is registered for
	/// updates.
	/// </summary>
	protected System.Action 	mOnStageUpdateAction = null;

	protected bool 				mDarkened;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="n">The name of the page</param>
    public FUIPage(string n)
    {
		//
		// Basics
		//

        Name 			= n;
        // Starts false; HandleAddedToStage sets it true and HandleRemovedFromStage sets it false
        // again.
        On 				= false;

		//
		// Transitions
		//

		SetDefaultTransitionInFade();

		Modal = false;

		mDarkened = false;

        DarkenLower     = false;

		TransitionInInProgress = false;
		TransitionOutInProgress = false;

		//
        // Letterbox
		// 

		mLetterboxTopBar = new FNode();
		
		mLetterboxTopBarCollider 		= new FUICollider(string.Empty);
		mLetterboxTopBarCollider 	   .SetParent(mLetterboxTopBar);

		// The bar sprite is tinted black and stretched to the bar's size in LayoutPage.
		mLetterBoxTopBarBackground 	= new FSprite("WhiteSquare.png");
		mLetterBoxTopBarBackground 	   .SetParent(mLetterboxTopBar);
		mLetterBoxTopBarBackground 	   .Color = Color.black;

		mLetterboxBottomBar = new FNode();

		mLetterboxBottomBarCollider 	= new FUICollider(string.Empty);
		mLetterboxBottomBarCollider 	   .SetParent(mLetterboxBottomBar);

		mLetterboxBottomBarBackground 	= new FSprite("WhiteSquare.png");
		mLetterboxBottomBarBackground 	   .SetParent(mLetterboxBottomBar);
		mLetterboxBottomBarBackground 	   .Color = Color.black;

		//
		// Popup Card
		// 	

		mPopupCardCollider = new FUICollider(string.Format("Page{0}PopupCardCollider", Name));
		mPopupCardCollider.SetParent(this);
		// Sized to the screen once here; LayoutPage does not resize it.
		mPopupCardCollider.SetSize(Futile.Screen.Size);
		mPopupCardCollider.AddSignalRelease(new System.Action<FUICollider, FTouch>(HandlePopupCardPressEnd));
		// Stays disabled until ShowPopupCard enables it, and HidePopupCard disables it again.
		mPopupCardCollider.Enabled = false;

        Blocking = true;
    }

	///////////////////////////////////////////////////////////////////////
	// Properties
	///////////////////////////////////////////////////////////////////////

    public TransitionStyles TransitionStyle { get; set; }

	/// <summary>
	/// Setting this to false skips only the next animated TransitionIn: that call resets it to true
	/// and returns without touching the dialog.
	/// </summary>
	public bool DoTransition 
	{
		get 
		{
			return mDoTransition;
		}
		set
		{
			mDoTransition = value;
		}
	}

	public Vector2 	TransitionInPosition { get; set; }

	public GoEaseType TransitionDialogInEaseType { get; set; }
	public float TransitionDialogInTime { get; set; }
	public float TransitionFadeInTime { get; set; }

	public Vector2 	TransitionOutPosition { get; set; }

	public GoEaseType 	TransitionDialogOutEaseType { get; set; }
	public float 		TransitionDialogOutTime { get; set; }
	public float 		TransitionFadeOutTime { get; set; }

    public bool IsTransitioning 
	{
        get 
		{ 
			return TransitionInInProgress || TransitionOutInProgress; 
		}
    }

    public bool TransitionInInProgress { get; set; }
    public bool TransitionOutInProgress { get; set; }

    public bool On { get; set; }

    /// <summary>
    /// Compares by reference with the HUD's current top page.
    /// </summary>
    public bool IsTopPage
    {
        get
        {
            return (FApp.HUD.TopPage == this);
        }
    }

	public bool Modal {get; set;}

	public bool Darkened
	{
		get {return mDarkened;}
	}

	public bool DarkenLower {get; set;}

	public bool Blocking {get; set;}

	///////////////////////////////////////////////////////////////////////
	// Methods (public)
	///////////////////////////////////////////////////////////////////////

	public void SetOnStageUpdateAction(System.Action pAction)
	{
		mOnStageUpdateAction = pAction;
	}

	public void ClearOnStageUpdateAction()
	{
		mOnStageUpdateAction = null;
	}

	public virtual void LayoutPage()
	{
		// Each bar is docked inside the page at full screen width and cLetterboxHeight tall, and
		// its collider and sprite fill it. The extents then become a screen-sized rect centred on
		// the origin; for example, a 1024x768 screen gives (-512, -384, 1024, 768).
		mLetterboxTopBar.DockInside(this, InnerDock.Top, Futile.Screen.Width, FUI.Screens.cLetterboxHeight, 0, 0);
		mLetterboxTopBarCollider.ExpandToFill(mLetterboxTopBar, 0, 0);
		mLetterBoxTopBarBackground.ExpandToFill(mLetterboxTopBar, 0, 0);

		mLetterboxBottomBar.DockInside(this, InnerDock.Bottom, Futile.Screen.Width, FUI.Screens.cLetterboxHeight, 0, 0);
		mLetterboxBottomBarCollider.ExpandToFill(mLetterboxBottomBar, 0, 0);
		mLetterboxBottomBarBackground.ExpandToFill(mLetterboxBottomBar, 0, 0);

		MarkDirtyRecursive();
		_mExtentsDoNotCallDirectly.Set(Futile.Screen.Width * -0.5f, Futile.Screen.Height * -0.5f, Futile.Screen.Width, Futile.Screen.Height);
	}

	///////////////////////////////////////////////////////////////////////
	// Methods (protected)
	///////////////////////////////////////////////////////////////////////

	protected void SetDefaultTransitionInFade()
	{
		// In the fade branch only Alpha is tweened and no ease is set, so the BackOut and BackIn
		// ease types here matter only if the style is later switched.
		TransitionStyle = TransitionStyles.Fade;
        TransitionInPosition = Vector2.zero;
        TransitionDialogInEaseType = GoEaseType.BackOut;

        TransitionOutPosition = Vector2.zero;
        TransitionDialogOutEaseType = GoEaseType.BackIn;

        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionFadeInTime = 0.15f;
        TransitionFadeOutTime = 0.1f;
	}

	protected void SetDefaultTransitionInTop()
	{
		// Top style slides the dialog in from one unit beyond its own height above the origin,
		// using ExpoInOut; it leaves with CubicIn.
		TransitionStyle = TransitionStyles.Top;
        TransitionInPosition = Vector2.zero;
        TransitionDialogInEaseType = GoEaseType.ExpoInOut;

        TransitionOutPosition = Vector2.zero;
        TransitionDialogOutEaseType = GoEaseType.CubicIn;

        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionFadeInTime = 0.15f;
        TransitionFadeOutTime = 0.1f;
	}

	protected void SetDefaultTransitionInRight()
	{
		// Leaves TransitionInPosition and TransitionOutPosition unchanged, because edge styles
		// compute their off-screen position from the dialog's extents and ignore those values.
		TransitionStyle = TransitionStyles.Right;
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.CubicIn;

        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;
	}

	protected void SetDefaultTransitionInLeft()
	{
		TransitionStyle = TransitionStyles.Left;
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.CubicIn;

        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;
	}

	protected override bool HasConstraintError()
	{
		return false;
	}

	public override void HandleAddedToStage()
    {
		// Clearing both flags means a page that is re-added while a tween was still running starts
		// with no transition marked in progress.
		TransitionInInProgress = false;
		TransitionOutInProgress = false;

        // Without a Futile instance it returns before the base handling, so On, the colour reset
        // and screen tracking are all skipped.
        if (Futile.Instance == null)
        {
            return;
        }

        // Removing the handler before adding it keeps HandleUpdate registered only once, even if
        // the page is added twice without being removed in between.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate   (HandleUpdate);

		base.HandleAddedToStage(); 

        On = true;

		// Resets the page tint to white on every add.
		Color = Color.white;

		// Track the screen view
		FApp.TrackScreenView(Name);
    }

    public override void HandleRemovedFromStage() 
    {   
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		
		base.HandleRemovedFromStage(); 

        On = false;

		// Any open popup card is unparented and disposed when the page leaves the stage.
		HidePopupCard();
    }

	public override void SelfResizeExtents()
	{
		// The rect is centred on the origin, so its center is (0, 0) and the page is placed at the
		// origin on every resize.
		_mExtentsDoNotCallDirectly.Set(Futile.Screen.Width * -0.5f, Futile.Screen.Height * -0.5f, Futile.Screen.Width, Futile.Screen.Height);

		Position = _mExtentsDoNotCallDirectly.center;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (mOnStageUpdateAction != null)
		{
			mOnStageUpdateAction();
		}
	}

	///////////////////////////////////////////////////////////////////////
	// Transition Methods
	///////////////////////////////////////////////////////////////////////

	protected Vector2 GetTransitionInPosition(FNode node, TransitionStyles transitionStyle)
	{
		// Only the three position styles use TransitionInPosition; every other style rests the
		// dialog at the origin.
		switch (transitionStyle)
		{
			case TransitionStyles.Fade:
			{
				return Vector2.zero;
			}

			case TransitionStyles.Position:
			case TransitionStyles.FadePosition:
			case TransitionStyles.ScalePosition:
			{
				return TransitionInPosition;
			}

			case TransitionStyles.Left:
			case TransitionStyles.Right:
			case TransitionStyles.Top:
			case TransitionStyles.Bottom:
			{
				return Vector2.zero;
			}

			case TransitionStyles.Scale:
			{
				return Vector2.zero;
			}
		}

		return Vector2.zero;
	}

	protected Vector2 GetTransitionOutPosition(FNode node, TransitionStyles transitionStyle)
	{
		switch (transitionStyle)
		{
			case TransitionStyles.Fade:
			{
				return Vector2.zero;
			}

			case TransitionStyles.Position:
			case TransitionStyles.FadePosition:
			case TransitionStyles.ScalePosition:
			{
				return TransitionOutPosition;
			}

			case TransitionStyles.Left:
			case TransitionStyles.Right:
			case TransitionStyles.Top:
			case TransitionStyles.Bottom:
			{
				// Edge styles put the dialog one unit beyond its own size. For example, Left with
				// width 400 gives (-401, 0) and Top with height 300 gives (0, 301). A null node
				// yields the origin.
				if (node == null)
				{
					return Vector2.zero;
				}

				Vector2 offScreen = Vector2.zero;

				if (transitionStyle == TransitionStyles.Left)
				{
					offScreen.x = (-node.Extents.width - 1.0f);
				}
				else if (transitionStyle == TransitionStyles.Right)
				{
					offScreen.x = (node.Extents.width + 1.0f);
				}
				else if (transitionStyle == TransitionStyles.Top)
				{
					offScreen.y = (node.Extents.height + 1.0f);
				}
				else if (transitionStyle == TransitionStyles.Bottom)
				{
					offScreen.y = (-node.Extents.height - 1.0f);
				}

				return offScreen;
			}

			case TransitionStyles.Scale:
			{
				return Vector2.zero;
			}
		}

		return Vector2.zero;
	}

    // Abstract in
    public virtual void TransitionIn()
    {

    }

    // Abstract in that children use
    protected virtual void TransitionIn(FNode dialog)
    {   
		// Uses the page's configured in-time, fade time and style.
		TransitionIn(dialog, TransitionDialogInTime, TransitionFadeInTime, TransitionStyle);
    }

	protected virtual void TransitionIn(FNode dialog, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
	{
		// This is a one-shot skip: the flag is re-armed and the dialog is left exactly where it
		// is.
		if (DoTransition == false)
		{
			DoTransition = true;

			return;
		}

        // The flag is cleared by OnCompleteTransitionIn when the tween ends, or by
        // ForceTransitionComplete or HandleAddedToStage.
        TransitionInInProgress = true;

		// For slide styles posOut is the start point and posIn the resting point; the other styles
		// rest at posIn.
		Vector2 posIn = GetTransitionInPosition(dialog, transitionStyle);
		Vector2 posOut = GetTransitionOutPosition(dialog, transitionStyle);

		if (dialog == null)
		{
			return;
		}

		switch (transitionStyle)
		{
			case TransitionStyles.Fade:
			case TransitionStyles.FadePosition:
			{
				if (dialog != null)
				{
					// Fade styles snap the dialog to posIn and tween Alpha from 0 to 1 over
					// dialogTime, with no ease set.
					dialog.Position = posIn;
					dialog.Alpha = 0.0f;
					Go.to(dialog, dialogTime, new GoTweenConfig()
						.floatProp("Alpha", 1.0f)
						.onComplete(tween => OnCompleteTransitionIn(tween)));						
				}
				break;
			}
			
			case TransitionStyles.Left:
			case TransitionStyles.Right:
			case TransitionStyles.Top:
			case TransitionStyles.Bottom:
			case TransitionStyles.Position:
			{
				if (dialog != null)
				{
					// Slides from posOut to posIn. For Left with width 400, the dialog starts at
					// (-401, 0) and eases to (0, 0).
					dialog.Position = posOut;
					Go.to(dialog, dialogTime, new GoTweenConfig()
						.vector2Prop("Position", posIn)
						.setEaseType(TransitionDialogInEaseType)
						.onComplete(tween => OnCompleteTransitionIn(tween)));						
				}
				break;
			}

			case TransitionStyles.Scale:
			{
				if (dialog != null)
				{
					dialog.Position = posIn;
					// Grows in place from scale 0 to 1.
					dialog.Scale = 0.0f;
					Go.to(dialog, dialogTime, new GoTweenConfig()
						.floatProp("Scale", 1.0f)
						.setEaseType(TransitionDialogInEaseType)
						.onComplete(tween => OnCompleteTransitionIn(tween)));						
				}
				break;
			}

			case TransitionStyles.ScalePosition:
			{
				if (dialog != null)
				{
					dialog.Position = posOut;
					// Starts at posOut at 0.01 scale, then moves and grows together into posIn at
					// full scale.
					dialog.Scale = 0.01f;
					Go.to(dialog, dialogTime, new GoTweenConfig()
						.vector2Prop("Position", posIn)
						.floatProp("Scale", 1.0f)
						.setEaseType(TransitionDialogInEaseType)
						.onComplete(tween => OnCompleteTransitionIn(tween)));						
				}
				break;
			}
		}
	}

	///////////////////////////////////////////////////////////////////////
	// TransitionOut
	///////////////////////////////////////////////////////////////////////

    public virtual void TransitionOut()
    {
    }	

    protected virtual void TransitionOut(FNode dialog)
    {
		TransitionOut(dialog, TransitionDialogOutTime, TransitionFadeOutTime, TransitionStyle);
	}

	protected virtual void TransitionOut(FNode dialog, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
	{
		// Repeated calls are ignored while an out-transition is running, so only one out tween is
		// started for it.
		if (TransitionOutInProgress == true)
		{
			return;
		}

		TransitionOutInProgress = true;

		// Out tweens run from wherever the dialog currently is; only the target comes from the
		// style.
		Vector2 posOut = GetTransitionOutPosition(dialog, transitionStyle);

		switch (transitionStyle)
		{
			case TransitionStyles.Fade:
			case TransitionStyles.FadePosition:
			{
				if (dialog != null)
				{
					// Fade styles tween Alpha to 0 without moving the dialog.
					Go.to(dialog, dialogTime, new GoTweenConfig()
						.floatProp("Alpha", 0.0f)
						.onComplete(tween => OnCompleteTransitionOut(tween)));						
				}
				break;
			}

			case TransitionStyles.Left:
			case TransitionStyles.Right:
			case TransitionStyles.Top:
			case TransitionStyles.Bottom:
			case TransitionStyles.Position:
			{
				if (dialog != null)
				{
					Go.to(dialog, dialogTime, new GoTweenConfig()
						.vector2Prop("Position", posOut)
						.setEaseType(TransitionDialogOutEaseType)
						.onComplete(tween => OnCompleteTransitionOut(tween)));						
				}
				break;
			}

			case TransitionStyles.Scale:
			{
				if (dialog != null)
				{
					Go.to(dialog, dialogTime, new GoTweenConfig()
						.floatProp("Scale", 0.0f)
						.setEaseType(TransitionDialogOutEaseType)
						.onComplete(tween => OnCompleteTransitionOut(tween)));						
				}
				break;
			}

			case TransitionStyles.ScalePosition:
			{
				if (dialog != null)
				{
					Go.to(dialog, dialogTime, new GoTweenConfig()
						.vector2Prop("Position", posOut)
						.floatProp("Scale", 0.0f)
						.setEaseType(TransitionDialogOutEaseType)
						.onComplete(tween => OnCompleteTransitionOut(tween)));						
				}
				break;
			}
		}
	}

	public virtual void StopAllTransitions()
	{

	}

	/// <summary>
	/// Runs the in-completion handler with no tween to clear the in-progress flag; overrides of
	/// OnCompleteTransitionIn receive null here.
	/// </summary>
	public virtual void ForceTransitionComplete()
	{
		OnCompleteTransitionIn(null);
	}

    protected virtual void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        TransitionInInProgress = false;
    }

    protected virtual void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        // Completion removes this page from the HUD, so finishing the out-transition is what
        // closes the page.
        TransitionOutInProgress = false;

		FApp.HUD.RemovePage(this);
    }

	protected virtual void OnCompleteTransitionOut()
    {
        // This is the same completion without a tween argument, for callers that end an
        // out-transition without Go.
        TransitionOutInProgress = false;

		FApp.HUD.RemovePage(this);
    }

	///////////////////////////////////////////////////////////////////////
	// Animation Methods
	///////////////////////////////////////////////////////////////////////

	public virtual void TweenColor(Color color, float duration)
	{
		KillTweens(false);
		
		// Tweens the page's Color property to the target over duration through an entity action.
		FEntityActionTweenPropertyToColor pAction = new FEntityActionTweenPropertyToColor(duration, "Color", color);
		AddAction(pAction);
	}

	public void FlyoffString(string font, int fontSize, string text, Color color, Vector2 startPosition, Vector2 endPosition, float endScale, float delay)
    {
        FLabel label = new FLabel(font, text, fontSize, true, true);
        label.SetParent(this);
        label.DockInside(this, InnerDock.Center, 160, 48);
        label.Color = color;
        // startPosition is assigned after docking and is where the label begins, at scale 0.
        label.Position = startPosition;
        label.Scale = 0.0f;

        // After the delay, the label pops to half scale in 0.05s. It then moves from startPosition
        // to endPosition while growing to 1 over 0.3s, scales to endScale over 0.5s, fades out
        // over 0.2s and unparents itself. That is 1.05s in all after the delay.
        FEntityActionSequence pActionSeq = new FEntityActionSequence();
		pActionSeq.Add(new FEntityActionDelay(delay));
		pActionSeq.Add(new FEntityActionTweenPropertyToFloat(0.05f,  "Scale", 0.5f, GoEaseType.CubicInOut));

		FEntityActionSpawn pActionParallel2 = new FEntityActionSpawn();
		pActionParallel2.Add(new FEntityActionTweenPropertyToVector2(0.3f, "Position", startPosition, endPosition, GoEaseType.CubicInOut));
		pActionParallel2.Add(new FEntityActionTweenPropertyToFloat(0.3f,   "Scale", 1.0f, GoEaseType.CubicInOut));
		pActionSeq.Add(pActionParallel2);

		FEntityActionSpawn pActionParallel = new FEntityActionSpawn();
		pActionParallel.Add(new FEntityActionTweenPropertyToFloat(0.5f, "Scale", endScale, GoEaseType.CubicInOut));
		pActionSeq.Add(pActionParallel);

		FEntityActionSpawn pActionParallel3 = new FEntityActionSpawn();
		pActionParallel3.Add(new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.0f, GoEaseType.CubicInOut));
		pActionSeq.Add(pActionParallel3);

		pActionSeq.Add(new FEntityActionCallMethod(() => label.Unparent()));

		label.AddAction(pActionSeq);
    }

    public void FlyoffString2(string font, int fontSize, string text, Color color, Vector2 position, string icon, Color iconColor)
    {
        // A 1x1 centred holder lets the label and optional icon move, fade and skew as one.
        FNode n = new FNode();
        n.SetParent(this);
        n.DockInside(this, InnerDock.Center, 1, 1);

        FLabel label = new FLabel(font, text, fontSize, true, true);
        label.SetParent(n);
        label.Color = color;
        label.Justify(FNode.Sides.Left, FNode.Sides.Right);
        label.DockInside(n, InnerDock.Center, 160, 48, 24, 0);

        // The icon is added only when FCoreUtil.Valid accepts its name, and it is docked to the
        // right of the label at 48x48.
        if (FCoreUtil.Valid(icon))
        {
            FSprite s = new FSprite(icon);
            s.SetParent(n);
            s.Color = iconColor;
            s.DockOutside(label, OuterDock.Right, 48, 48);
        }

        // Starts 200 units to the right of position, invisible and skewed by 40.
        n.Position = position + new Vector2(200, 0);
        n.Alpha = 0;
        n.SkewX = 40;

        // Fades in over 0.1s while sliding to position and unskewing over 0.5s. It then holds
        // 0.6s, fades and drifts 20 units down over 0.3s, and unparents itself: about 1.4s in all.
        FEntityActionSequence pActionSeq = new FEntityActionSequence();
        FEntityActionSpawn pActionParallel = new FEntityActionSpawn();
        pActionParallel.Add(new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f));
        pActionParallel.Add(new FEntityActionTweenPropertyToVector2(0.5f, "Position", position, GoEaseType.BackOut));
        pActionParallel.Add(new FEntityActionTweenPropertyToFloat(0.5f, "SkewX", 0.0f, GoEaseType.BackOut));
        pActionSeq.Add(pActionParallel);


        pActionSeq.Add(new FEntityActionDelay(0.6f));


        FEntityActionSpawn pActionParallel2 = new FEntityActionSpawn();
        pActionParallel2.Add(new FEntityActionTweenPropertyToFloat(0.3f, "Alpha", 0.0f));
        pActionParallel2.Add(new FEntityActionTweenPropertyToVector2(0.3f, "Position", position - new Vector2(0, 20), GoEaseType.SineIn));
        pActionSeq.Add(pActionParallel2);

        pActionSeq.Add(new FEntityActionCallMethod(() => n.Unparent()));
        n.AddAction(pActionSeq);
    }

	///////////////////////////////////////////////////////////////////////
	// Letterbox
	///////////////////////////////////////////////////////////////////////

	protected void AddLetterboxBars()
	{
		// Attaches both bars at once with no animation, calling MoveToBottom on the top bar first
		// and then the bottom bar.
		mLetterboxTopBar.SetParent(this);
		mLetterboxBottomBar.SetParent(this);
		mLetterboxTopBar.MoveToBottom();
		mLetterboxBottomBar.MoveToBottom();
	}

	protected virtual void AnimateLetterboxBars(bool animIn, bool moveToBottom = true, float animTime = -1)
	{
		// A negative animTime (the default -1) selects cLetterboxAnimTime; zero is accepted and
		// used as is.
		float animTimeActual = FUIPage.cLetterboxAnimTime;
		if(animTime >= 0.0f)
		{
			animTimeActual = animTime;
		}
		float bleedExtra = 5.0f;
		// Animating in does nothing when the top bar is already on stage, so a repeated call does
		// not restart the slide.
		if (animIn && !mLetterboxTopBar.OnStage)
		{
			mLetterboxTopBar.SetParent(this);
			mLetterboxBottomBar.SetParent(this);
			if(moveToBottom)
			{
				mLetterboxTopBar.MoveToBottom();
				mLetterboxBottomBar.MoveToBottom();
			}

			float height = Extents.height;

			// With height 768, the top bar starts at 384 + 75 + 5 = 464 and slides 150 down to
			// 314. The bottom bar starts at -384 - 75 = -459 and rises to -309. The extra 5
			// applies only to the top bar.
			float onScreenY = ((height * 0.5f) + (75.0f) + bleedExtra);
			mLetterboxTopBar.y = (onScreenY);
			mLetterboxTopBar.StopAllActions();
			mLetterboxTopBar.AddAction(new FEntityActionTweenPropertyToFloat(animTimeActual, "y", onScreenY, onScreenY - 150, GoEaseType.SineOut));
			
			float onScreenY2 = ((height * -0.5f) + (-75.0f));
			mLetterboxBottomBar.y = (onScreenY2);
			mLetterboxBottomBar.StopAllActions();
			
			// Only the bottom bar's sequence calls LetterboxBarsTransitionedIn, and only after its
			// slide ends.
			FEntityActionSequence pActionSeq = new FEntityActionSequence(
				new FEntityActionTweenPropertyToFloat(animTimeActual, "y", onScreenY2, onScreenY2 + 150, GoEaseType.SineOut),
				new FEntityActionCallMethod(() => LetterboxBarsTransitionedIn())
			);
			
			mLetterboxBottomBar.AddAction(pActionSeq);
		}
		else if (animIn == false)
		{
			float height = Extents.height;

			// The out start points equal the in end points: with height 768, the top bar goes from
			// 314 to 464 and the bottom bar from -309 to -459.
			float offScreenY = ((height * 0.5f) + (-75.0f) + bleedExtra);
			mLetterboxTopBar.StopAllActions();
			
			float offScreenY2 = ((height * -0.5f) + (75.0f));
			mLetterboxBottomBar.StopAllActions();

			// When on stage, the top bar's sequence unparents both bars after its slide; the
			// bottom bar's tween has no callback of its own.
			if (mLetterboxTopBar.OnStage)
			{
				mLetterboxTopBar.y = (offScreenY);
				FEntityActionSequence pActionSeq = new FEntityActionSequence(
					new FEntityActionTweenPropertyToFloat(animTimeActual, "y", offScreenY, offScreenY + 150, GoEaseType.SineIn),
					new FEntityActionCallMethod(() => RemoveLetterboxBars())
				);
				mLetterboxTopBar.AddAction(pActionSeq);

				mLetterboxBottomBar.y = (offScreenY2);
				mLetterboxBottomBar.AddAction(new FEntityActionTweenPropertyToFloat(animTimeActual, "y", offScreenY2, offScreenY2 - 150, GoEaseType.SineIn));
			}
			else
			{
				// Off stage, the bars are placed at their hidden positions and detached at once.
				mLetterboxTopBar.y = (offScreenY + 150);
				mLetterboxBottomBar.y = (offScreenY2 - 150);

				RemoveLetterboxBars();
			}
		}
	}

	protected virtual void RemoveLetterboxBars()
	{
		mLetterboxTopBar.Unparent();
		mLetterboxBottomBar.Unparent();
	}

	/// <summary>
	/// Called after the bottom bar finishes sliding in; it is empty here.
	/// </summary>
	public virtual void LetterboxBarsTransitionedIn()
	{

	}

	///////////////////////////////////////////////////////////////////////
	// Misc
	///////////////////////////////////////////////////////////////////////

	public virtual bool HandleBackKey()
	{
            // Base pages leave the back key unhandled and return false.
            return false;
        }

	public virtual void Darken()
	{
		// The flag makes repeated Darken calls do nothing; the page is tinted to half grey.
		if(mDarkened)
		{
			return;
		}
		
		mDarkened = true;
		
		Color = new Color(0.5f, 0.5f, 0.5f);
	}

	public virtual void UnDarken()
	{
		if(!mDarkened)
		{
			return;
		}
		
		mDarkened = false;
		
		Color = Color.white;
	}
    
	public virtual void SetPageDepth(int depth)
	{
		// For example, with mHackDepth set, SetPageDepth(3) stores 999.
		mPageDepth = mHackDepth ? 999 : depth;
	}	

	public void SetHackPageDepth(bool hack)
    {
		mHackDepth = hack;
		// Re-applies the stored depth. Turning the flag on overwrites mPageDepth with 999, and
		// turning it off later keeps 999 until the next SetPageDepth call.
		this.SetPageDepth(mPageDepth);
    }

    ///////////////////////////////////////////////////////////////////////
	// Popup Card 
	///////////////////////////////////////////////////////////////////////

	public void HandlePopupCardPressEnd(FUICollider coll, FTouch touch)
	{
		HidePopupCard();
	}
	
	public void ShowPopupCard(TangoSim.FSimProtoCard simProtoCard, Vector2? pos = null, Vector2? startPos = null, bool stackOnRight = true)
	{
		// Only one card is shown at a time; a second call returns while one is up.
		if (mPagePopupCard != null)
		{
			return;
		}

		// The width scale fits the card plus its unit-state panel into the screen width minus that
		// same width. With a 1000-wide screen and a 500-wide card plus panel, percentScreen is
		// 0.5, the target width is 500 and the width scale is 1.0.
		float desiredWidth = FVisCard.cSizeFullDetails.x + FVisCard.cUnitStateSize.x;
		float percentScreen = 1.0f - (desiredWidth / Futile.Screen.Width);

		float desiredScreenWidth = Futile.Screen.Width * percentScreen;

		float desiredScreenWidthScale = desiredScreenWidth / desiredWidth;

		float desiredScreenHeight = Futile.Screen.Height * 0.75f;
		if (FApp.OnMobileSmallScreen())
		{
			desiredScreenHeight = Futile.Screen.Height * 0.9f;
		}

		// The height scale fits the card's height into 75% of the screen, or 90% on small mobile
		// screens, and the smaller scale wins; for example, 1.0 against 0.75 gives 0.75.
		float desiredScreenHeightScale = desiredScreenHeight / FVisCard.cSizeFullDetails.y;

		float desiredScale = Mathf.Min(desiredScreenWidthScale, desiredScreenHeightScale);

		// Off mobile, the chosen scale is further multiplied by
		// FVisCard.cStandalonePopupCardMultiplier.
		if (!FApp.OnMobile())
		{
			desiredScale *= FVisCard.cStandalonePopupCardMultiplier;
		}

		// A missing pos places the card at the origin.
		pos = pos ?? Vector2.zero;

		mPagePopupCard = FVisCard.PopupAtPosition(this, simProtoCard, null, pos.Value, 0.0f, true, desiredScale, true, false, true);

		if (!stackOnRight)
		{
			mPagePopupCard.UnitStateNode.ClearPosition();
			mPagePopupCard.SetUnitStatePlacement(OuterDock.Right);
		}

		FNode unitState = mPagePopupCard.UnitStateNode;

		// The unit-state panel starts squashed to 0.01 wide and shifted 250 units left, or 250
		// right and 28 up when not stacking on the right. It then returns to its saved x while
		// unsquashing.
		unitState.ScaleX = 0.01f;

		Vector2 unitStatePos = unitState.Position;

		if (!stackOnRight)
		{
			unitState.Position = (unitState.Position + new Vector2(250, 28));
		}
		else
		{
			unitState.Position = (unitState.Position - new Vector2(250, 0));
		}

		float animTime = 0.2f;

		// startPos defaults to the card's placed position, so in that case only the scale visibly
		// animates.
		startPos = startPos ?? mPagePopupCard.Position;

		// Over 0.2s the card grows from half to full desiredScale while moving from startPos to
		// its placed position.
		FEntityActionSpawn pActionParallel = new FEntityActionSpawn(
			new FEntityActionTweenPropertyToFloat(animTime, "Scale", desiredScale * 0.5f, desiredScale, GoEaseType.SineOut),
			new FEntityActionTweenPropertyToFloat(animTime, "x", startPos.Value.x, mPagePopupCard.Position.x, GoEaseType.SineOut),
			new FEntityActionTweenPropertyToFloat(animTime, "y", startPos.Value.y, mPagePopupCard.Position.y, GoEaseType.SineOut));

		// The panel waits about 0.067s, then slides back to its saved x over 0.133s while its
		// ScaleX reaches 1 in 0.067s.
		FEntityActionSequence pActionSeq = new FEntityActionSequence
			(
				new FEntityActionDelay(animTime / 3.0f),
				new FEntityActionSpawn
				(
					new FEntityActionTweenPropertyToFloat(animTime / 3.0f * 2.0f, "x", unitStatePos.x, GoEaseType.SineOut),
					new FEntityActionTweenPropertyToFloat(animTime / 3.0f, "ScaleX", 1.0f, GoEaseType.SineIn)
				)
			);

		mPagePopupCard.AddAction(pActionParallel);
		unitState.AddAction(pActionSeq);

		// Moved to top so the next release anywhere hits this collider and hides the card.
		mPopupCardCollider.Enabled = true;
		mPopupCardCollider.MoveToTop();

		FApp.SoundManager.PlaySoundSet("UI.DeckBuilder.PopupCard");
	}

	public void HidePopupCard()
	{
		// With no card shown, this only disables the collider.
		if (mPagePopupCard != null)
		{
			if (mPagePopupCard.OnStage)
			{
				mPagePopupCard.Unparent();
			}

			mPagePopupCard.Dispose();
			mPagePopupCard = null;
		}
		mPopupCardCollider.Enabled = false;
	}
}
