using UnityEngine;

/// <summary>
/// A node that can have a Touch passed to it, by FStageRoot
/// </summary>
public interface FSingleTouchableInterface {
    /// <summary>
    /// Attempts to handle the Touch, which is currently BeganPhased
    /// </summary>
    /// <returns><c>true</c>, if touch was handled, <c>false</c> otherwise.</returns>
    /// <param name="touch">Touch.</param>
    /// <param name="ignoreTouchable">Ignore touchable, usually this</param>
    bool HandleSingleTouchBegan(FTouch touch, FSingleTouchableInterface ignoreTouchable=null);
    /// <summary>
    /// Handles the single touch moved, which is currently MovedPhased
    /// </summary>
    /// <param name="touch">Touch.</param>
    void HandleSingleTouchMoved(FTouch touch);
    /// <summary>
    /// Handles the single touch ended, which is currently EndedPhased
    /// </summary>
    /// <param name="touch">Touch.</param>
    void HandleSingleTouchEnded(FTouch touch);
    /// <summary>
    /// Handles the single touch canceled, which is currently CanceledPhased
    /// </summary>
    /// <param name="touch">Touch.</param>
    void HandleSingleTouchCanceled(FTouch touch);
    /// <summary>
    /// Handles the additional touch, after another touch has been consumed
    /// </summary>
    /// <param name="touch">Touch.</param>
    void HandleAdditionalTouch(FTouch touch);
    /// <summary>
    /// Determines whether a specified <see cref="FSingleTouchableInterface"/> can handle the touch
    /// </summary>
    /// <param name="touch">Touch.</param>
    /// <param name="ignoreTouchable">Ignore touchable, usually this</param>
    bool CanHandleTouch(FTouch touch, FSingleTouchableInterface ignoreTouchable = null);
    
    /// <summary>
    /// Gets the name used for logging
    /// </summary>
    /// <value>The log name.</value>
    string LogName { get; }
    /// <summary>
    /// Gets the touch priority.
    /// </summary>
    /// <value>The touch priority.</value>
    int TouchPriority { get; }
    /// <value>The node.</value>
    FNode SingleTouchableNode { get; }

    /// <summary>
    /// Gets a value indicating whether this instance wants additional touches.
    /// </summary>
    /// <value><c>true</c> if want additional touches; otherwise, <c>false</c>.</value>
    bool WantAdditionalTouches { get; }
}
