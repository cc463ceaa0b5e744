/*
 * Wraps the platform touch-screen keyboard in a page that shows a small dialog echoing the typed
 * text. OpenKeyboard stores the callback, options and texts, then pushes this page.
 * HandleAddedToStage opens the native keyboard with those stored values, so they must be set
 * before the push. HandleUpdate polls the keyboard each frame, and FinishKeyboard reports the
 * result through the callback and transitions out. HandleRemovedFromStage deactivates the keyboard
 * and resets all per-use state, so each OpenKeyboard call starts fresh.
 */
using System;
using UnityEngine;

public class FPageKeyboard : FUIPage
{
	#region Constants

	protected const float cEntryTextPointSize = 48;
	protected const float cInstructionTextPointSize = 24;

	protected static readonly Vector2 cDialogSize = new Vector2(600.0f, 200.0f);
	protected static readonly Vector2 cDialogOffset = new Vector2(0, 40);

	protected static readonly Vector2 cEntryTextSize = new Vector2(560, 60);
	protected static readonly Vector2 cEntryTextOffset = new Vector2(0, -20);

	protected static readonly Vector2 cInstructionTextSize = new Vector2(560, 36);
	protected static readonly Vector2 cInstructionTextOffset = new Vector2(0, 20);


	#endregion

	protected FUICollider mScreenCollider;
	protected FUICollider mCollider;

	protected FNode mDialog;
	protected FSlicedSprite mBackground;

	protected FLabel mEntryText;
	protected FLabel mInstructionText;

	/// <summary>
	/// Receives whether input was confirmed, plus the emoji-stripped text. It is cleared on
	/// removal.
	/// </summary>
	protected Action<bool, string> OnKeyboardFinish;
	protected FKeyboardOptions mKeyboardOptions;
	/// <summary>
	/// Null when no keyboard is open; HandleUpdate does nothing in that state.
	/// </summary>
	protected TouchScreenKeyboard mKeyboard;

	protected string mDefaultText = string.Empty;
	protected string mPlaceholderText = string.Empty;

	public FPageKeyboard() : base("PageKeyboard")
	{
		this.TransitionDialogInEaseType = GoEaseType.BackOut;
		this.TransitionDialogOutEaseType = GoEaseType.Linear;
		this.TransitionDialogInTime = 0.5f;
		this.TransitionDialogOutTime = 0.1f;
		this.TransitionFadeInTime = 0.25f;
		this.TransitionFadeOutTime = 0.1f;
		this.TransitionStyle = TransitionStyles.Bottom;

		this.mScreenCollider = new FUICollider("ScreenCollider", false);
		this.mScreenCollider.AddSignalRelease(HandleScreenColliderRelease);
		this.mScreenCollider.SetParent(this);

		this.mCollider = new FUICollider("DialogCollider", false);
		this.mCollider.AddSignalRelease(HandleColliderRelease);
		this.mCollider.SetParent(this);

		this.mDialog = new FNode("DialogRoot");
		this.mDialog.SetParent(this);

		this.mBackground = new FSlicedSprite("Background", "DialogBackground004.png");
		this.mBackground.SetParent(mDialog);

		this.mEntryText = new FLabel("EntryText", "DefaultStyle", string.Empty, cEntryTextPointSize, true, true);
		this.mEntryText.SetParent(mBackground);

		this.mInstructionText = new FLabel("InstructionText", "DefaultStyle", FLoc.GetString("FinishKeyboardInput"), cInstructionTextPointSize, true, true);
		this.mInstructionText.SetParent(mBackground);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		this.mScreenCollider.DockInside(this, InnerDock.TopLeft, Futile.Screen.Size, 0, 0);
		this.mCollider.DockInside(this, InnerDock.Top, cDialogSize, cDialogOffset);

		this.mDialog.DockInside(this, InnerDock.Top, Futile.Screen.Size, 0, 0);
		this.mBackground.DockInside(mDialog, InnerDock.Top, cDialogSize, cDialogOffset);

		this.mEntryText.DockInside(mBackground, InnerDock.Bottom, cEntryTextSize, cEntryTextOffset);
		this.mInstructionText.DockInside(mBackground, InnerDock.Top, cInstructionTextSize, cInstructionTextOffset);

		this.MarkDirtyRecursive();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (this.mKeyboard != null)
		{
			// Cancel is checked before done, so a canceled keyboard reports false even if done is
			// also set.
			if (mKeyboard.wasCanceled)
			{
				FinishKeyboard(false);
			}
			else if (mKeyboard.done)
			{
				FinishKeyboard(true);
			}
			else
			{
				// Emoji are stripped before display. With Secure set, only the length shows; for
				// example, "abc" becomes "***".
				string txt = FCoreUtil.StripEmoji(mKeyboard.text);
				if (mKeyboardOptions.Secure == true)
				{
					int length = txt.Length;
					mEntryText.Text = new string('*', length);
				}
				else
				{
					mEntryText.Text = txt;
				}
			}
			// While a keyboard is open, this calls the Android activity's enableImmersiveSticky
			// every frame through raw JNI, with an empty argument list.
			AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
			System.IntPtr methodId = AndroidJNIHelper.GetMethodID (activity.GetRawClass (), "enableImmersiveSticky", "()V");
			AndroidJNI.CallVoidMethod(activity.GetRawObject(), methodId, new jvalue[0]);
		}
	}

	public void OpenKeyboard(Action<bool, string> onFinishCallback, FKeyboardOptions options, string text = "", string placeholderText = "")
	{
		this.OnKeyboardFinish = onFinishCallback;
		this.mDefaultText = text;
		this.mPlaceholderText = placeholderText;
		this.mKeyboardOptions = options; 

		// The fields set above are read when the page is added to stage.
		FApp.HUD.PushPage(FApp.HUD.PageKeyboard, true, false);
	}

	protected void FinishKeyboard(bool didFinish)
	{
		string text = string.Empty;

		if (this.mKeyboard != null)
		{
			// The text is read before the keyboard is deactivated and the field nulled. Nulling
			// the field stops HandleUpdate from finishing a second time.
			text = mKeyboard.text;
			mKeyboard.active = false;
			mKeyboard = null;
		}

		if (OnKeyboardFinish != null)
		{
			// On cancel the callback still receives whatever text was typed, with didFinish false.
			OnKeyboardFinish(didFinish, FCoreUtil.StripEmoji(text));
		}

		this.TransitionOut();
	}

	public void DisableCollider()
	{

	}

	#region Event Handling

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// The sixth argument, passed as false, is Unity's alert flag.
		this.mKeyboard = TouchScreenKeyboard.Open(mDefaultText,
		                                                       mKeyboardOptions.KeyboardType,
		                                                       mKeyboardOptions.Autocorrect,
		                                                       mKeyboardOptions.Multiline,
		                                                       mKeyboardOptions.Secure,
		                                                       false, 
		                                                       mPlaceholderText);

		this.LayoutPage();
		this.TransitionIn(this.mDialog);
		FApp.SoundManager.PlaySoundSet("UI_CardMenu_Open");
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		if (this.mKeyboard != null)
		{
			mKeyboard.active = false;
		}

		this.mKeyboard = null;
		this.OnKeyboardFinish = null;
		this.mDefaultText = string.Empty;
		this.mPlaceholderText = string.Empty;
		FApp.SoundManager.PlaySoundSet("UI_CardMenu_Close");
	}

	public override void TransitionOut()
	{
		this.TransitionOut(this.mDialog);
	}


	public void VoidCloseKeyboard()
	{
		this.FinishKeyboard(false);
	}

	#endregion

	public override bool HandleBackKey()
	{
		// Closes without FinishKeyboard, so the callback is not called here; removal later
		// deactivates the keyboard.
		this.TransitionOut();
		return true;
	}

	#region Events

	protected void HandleScreenColliderRelease(FUICollider collider, FTouch touch)
	{
		DoClose();
	}

	protected void HandleColliderRelease(FUICollider collider, FTouch touch)
	{

	}

	#endregion

	public void DoClose()
	{
		// Closing is queued as an action on the dialog instead of being run directly. It ends as a
		// cancel through VoidCloseKeyboard.
		FEntityActionSequence sequence = new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionCallMethod(VoidCloseKeyboard, true)
		});

		this.mDialog.AddAction(sequence);
	}
}
