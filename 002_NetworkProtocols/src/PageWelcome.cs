/*
 * A modal welcome dialog that walks a player through a queue of onboarding steps (welcome,
 * nickname, cards, heroes) and then closes. Callers fill the queue with ClearFlowStates and
 * AddFlowState before the page reaches the stage. HandleAddedToStage takes the first step, and
 * each advance press or successful nickname reply takes the next, until an empty queue runs
 * CloseDialog and fires the complete callbacks. Submitting a nickname either sends it over a
 * logged-in connection or connects and starts an auth attempt carrying it. Buttons stay disabled
 * and a spinner shows until HandleNicknameResult runs, from the connection's result event, the
 * player-meta state event or a connection failure.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageWelcome : FUIPage
{
/// <summary>
/// Upper bound on characters the nickname text entry accepts; it is handed to FTextEntry when the
/// entry is built.
/// </summary>
public static readonly int cMaxNameLength = 24;
/// <summary>
/// None means no step has been entered yet; HandleUpdate treats it as a cue to take the first
/// queued step.
/// </summary>
public enum States
{
None,
Welcome,
GetNickname,
Cards,
Heroes,
};
/// <summary>
/// Covers the whole screen, so a release outside the buttons reaches HandleScreenColliderRelease,
/// which bounces the advance button.
/// </summary>
protected FUICollider mScreenCollider;
protected FNode mDialog;
protected FSprite mBackground;
protected FSlicedSprite mInset;
protected FUIButton mAdvanceButton;
protected FUIButton mNewNicknameButton;
protected FUIButton mLoginButton;
/// <summary>
/// Gates the bounce animation: it is cleared when a bounce starts and set again by the sequence's
/// last step, so taps during a bounce do not restart it.
/// </summary>
protected bool mAdvanceButtonIdle;
/// <summary>
/// Multicast callback, invoked by CloseDialog once per stage visit because of the mCloseCalled
/// guard.
/// </summary>
protected System.Action mCompleteEvent;
protected bool mLoadedImages;
protected States mState = States.None;
/// <summary>
/// Reset in HandleAddedToStage so a reused page can close again.
/// </summary>
protected bool mCloseCalled;
protected FLabel mNicknameInstructions;
/// <summary>
/// Holds the nickname widgets; it is parented into mDialog only while the GetNickname step is
/// shown.
/// </summary>
protected FNode mNicknameNode;
protected FSlicedSprite mNicknameTextBackground;
protected FTextEntry mNicknameTextEntry;
protected Vector2 mSize = Vector2.zero;
/// <summary>
/// FIFO queue of steps, consumed from index 0 by AdvanceToNextFlowStateOrCloseDialog; once it is
/// empty the next advance closes the dialog.
/// </summary>
protected List<States> mFlowStates = new List<States>();
/// <summary>
/// Created lazily when a nickname request starts and destroyed when its result arrives.
/// </summary>
protected FUISpinner mSpinner = null;
/// <summary>
/// While set, ShowAdvanceButton ignores calls, so the per-frame update cannot re-enable the advance
/// button during a pending request.
/// </summary>
protected bool mWaitingForNicknameResponse = false;
protected bool mPregameHidden = false;
/// <summary>
/// Builds every widget once. The nickname widgets hang under mNicknameNode, which stays unparented
/// until the GetNickname step.
/// </summary>
public FPageWelcome() : base("PageWelcome")
{
Modal = true;
TransitionStyle = TransitionStyles.Scale;
base.SepiaUnder = true;
mScreenCollider = new FUICollider(base.Name + ".ScreenCollider", false);
mScreenCollider.AddSignalRelease(HandleScreenColliderRelease);
mScreenCollider.SetParent(this);
mDialog = new FNode(base.Name + ".Dialog");
mDialog.SetParent(this);
mBackground = new FSprite("WelcomeBackground.png");
mBackground.SetParent(mDialog);

// Inset
mInset = new FSlicedSprite(base.Name + ".Inset", "FrameRoundedCorners.png");
mInset.SetParent(mDialog);

mAdvanceButton = FUI.Buttons.AllocateStandardButton2("NextButton", HandleAdvanceButton);
mAdvanceButton.SetBackground("SpindleButtonGreen.png");
mAdvanceButton.SetParent(mDialog);

// Login Button
mLoginButton = new FUIButton(base.Name + ".LoginButton");
mLoginButton.SetBackground("SpindleButtonBlue.png");
mLoginButton.SetForegroundColor(FColorNames.Get("UIBody"));
mLoginButton.AddHandleRelease(HandleLoginButton);
if(FConfig.UseSteam)
{
mLoginButton.SetText(FLoc.GetString("PageBlade.Welcome.Login.Button.Steam", true), "DefaultStyleStroke", 36, 14);
}
else
{
mLoginButton.SetText(FLoc.GetString("PageBlade.Welcome.Login.Button", true), "DefaultStyleStroke", 24, 14);
}
mLoginButton.SetParent(mDialog);

// Nickname Stuff
string existingName;
string suggestedName;
// Under FConfig.UseSteam the platform username is suggested; otherwise the suggestion is the
// NewPlayerName format filled with a random number from RangeInt(100, 999). existingName holds a
// localization key for the instructions, not a name.
if(FConfig.UseSteam)
{
suggestedName = FApp.SteamManager.SteamClient.Username; // Use their Steam account name
existingName = "PageBlade.Welcome.NicknameInstructions.Steam";
}
else
{
suggestedName = FLoc.Format("NewPlayerName", FRandom.Generic.RangeInt(100,999)); // Use a random name
existingName = "PageBlade.Welcome.NicknameInstructions";
}

mNicknameNode = new FNode("NicknameNode");

mNicknameInstructions = new FLabel(base.Name + ".NicknameInstructions", "DefaultStyle", string.Empty, 36, true, true, false);
mNicknameInstructions.Color = FColorNames.Get("UIBody");
mNicknameInstructions.SetParent(mNicknameNode);

mNicknameInstructions.Text = FLoc.FormatEscapeText(existingName, suggestedName);

mNicknameTextBackground = new FSlicedSprite("NicknameTextBackground", "BlackSquare.png");
mNicknameTextBackground.SetParent(mNicknameNode);

mNicknameTextEntry = new FTextEntry("NicknameEntry", "DefaultStyleLight", 48, HorizSide.CenterX, VertSide.Top, cMaxNameLength);
mNicknameTextEntry.SetParent(mNicknameNode);
mNicknameTextEntry.SetKeyboardAutocorrect(false); // Disable autocorrect
// Prefilling means an untouched field still submits a non-empty name.
mNicknameTextEntry.SetText(suggestedName, false); // Start the field with the existing name

// The new-nickname button exists only without FConfig.UseSteam; LayoutPage checks the same flag
// before docking it.
if(!FConfig.UseSteam)
{
mNewNicknameButton = FUI.Buttons.AllocateStandardButton2("PageBlade.Welcome.NewNickname.Button", HandleNewNicknameButton);
mNewNicknameButton.SetBackground("SpindleButtonBlue.png");
mNewNicknameButton.SetParent(mNicknameNode);
}
}
/// <summary>
/// Must run before the page is added to the stage, because HandleAddedToStage immediately consumes
/// the first queued step.
/// </summary>
public void ClearFlowStates()
{
mFlowStates.Clear();
}
public void AddFlowState(States state)
{
mFlowStates.Add(state);
}

public override void LayoutPage()
{
base.LayoutPage();
mSize = new Vector2(1024, 900);


mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);

var nicknameSize = new Vector2(339, 750);
var titleSize = new Vector2(700, 220);
var messageSize = new Vector2(700, 230);
var buttonSize = new Vector2(600, 96);
var bottomLabelSize = new Vector2(700, 330);

// Width is the screen height scaled by 2436/1125 to keep that aspect ratio; for example, a height
// of 750 gives a width of 1624.
mBackground.DockInside(mDialog, InnerDock.Center, new Vector2(Futile.Screen.Height * 2436 / 1125, Futile.Screen.Height));
// The inset is 700 by 330 and sits 128 below the centre; the buttons and nickname widgets below
// dock relative to it.
mInset.DockInside(mBackground, InnerDock.Center, bottomLabelSize, 0, -128);

///////
// AdvanceButton line
Vector2 labelSize = new Vector2(600, 96);
Vector2 accountNameSize = new Vector2(580, 96);
Vector2 newNicknameSize = new Vector2(600, 96);
// With FConfig.UseSteam the advance button is raised by buttonSize.y + 32 = 128 so the login
// button can dock beneath it; otherwise it sits 24 up with the login button off the inset's
// bottom-right.
if(FConfig.UseSteam)
{
// Only a single button at the bottom
mAdvanceButton.DockInside(mInset, InnerDock.Bottom, buttonSize, 0, buttonSize.y + 32);
}
else
{
// One or two buttons
mAdvanceButton.DockInside(mInset, InnerDock.Bottom, buttonSize, 0, 24);
}

//////
// Nickname
mNicknameNode.DockInside(mInset, InnerDock.Top, titleSize.x, labelSize.y + 72, 0, -32);
// The new-nickname button and the text background dock to the same bottom slot; the two are
// swapped by parenting, so only one is visible at a time.
if(!FConfig.UseSteam)
{
mNewNicknameButton.DockInside(mNicknameNode, InnerDock.Bottom, newNicknameSize, 0, 0);

mNicknameTextBackground.DockInside(mNicknameNode, InnerDock.Bottom, labelSize, 0, 0);
mNicknameTextEntry.DockInside(mNicknameTextBackground, InnerDock.Center, accountNameSize, 0, 0);
}
mNicknameInstructions.DockInside(mNicknameNode, InnerDock.Top, new Vector2(labelSize.x, 64), 0, 0);

// Login Button
if(FConfig.UseSteam)
{
mLoginButton.DockOutside(mAdvanceButton, OuterDock.Bottom, buttonSize, 0, -16);
}
else
{
mLoginButton.DockOutside(mInset, OuterDock.BottomRight, 180, 120, 0, -16);
}

// Positions changed outside a redraw pass, so the tree is marked dirty to be redrawn.
MarkDirtyRecursive();
}

protected void LoadImages()
{
if(mLoadedImages == true)
	return;
mLoadedImages = true;
}
protected void UnloadImages()
{
if(mLoadedImages == false)
	return;
mLoadedImages = false;
}
/// <summary>
/// Removing before adding means a delegate registered twice is still invoked once.
/// </summary>
public void AddCompleteEvent(System.Action a) { mCompleteEvent -= a; mCompleteEvent += a; }
public void RemoveCompleteEvent(System.Action a) { mCompleteEvent -= a; }
/// <summary>
/// The update signal is removed before being added so repeated stage entries do not
/// double-register. Layout runs before the first step is entered, and an empty queue closes the
/// dialog right here.
/// </summary>
public override void HandleAddedToStage()
{
base.HandleAddedToStage();
Futile.Instance.RemoveSignalUpdate(HandleUpdate);
Futile.Instance.AddSignalUpdate(HandleUpdate);
FApp.MetaConnection.AddNicknameResultEvent(HandleNicknameResult);
if(!mLoadedImages)
	LoadImages();
mCloseCalled = false;
LayoutPage();
AdvanceToNextFlowStateOrCloseDialog();
TransitionIn(mDialog);
}
/// <summary>
/// Also drops the login-success action that HandleLoginButton may have registered.
/// </summary>
public override void HandleRemovedFromStage()
{
base.HandleRemovedFromStage();
FApp.HUD.PageEmail.RemoveLoginSuccessAction(UserChanged);
Futile.Instance.RemoveSignalUpdate(HandleUpdate);
FApp.MetaConnection.RemoveNicknameResultEvent(HandleNicknameResult);
UnloadImages();
}
/// <summary>
/// Runs every frame. None keeps pulling from the queue, Welcome keeps the advance button on, and
/// GetNickname enables it only while the entry has text.
/// </summary>
protected override void HandleUpdate()
{
base.HandleUpdate();
switch(mState)
{
case States.None:
	AdvanceToNextFlowStateOrCloseDialog();
break;
case States.Welcome:
mBackground.Visible = true;
ShowAdvanceButton(true);
break;
case States.GetNickname:
	
	if(mNicknameTextEntry == null)
		break;
	mBackground.Visible = true;
	ShowAdvanceButton(!string.IsNullOrEmpty(mNicknameTextEntry.Text));
	if(FApp.PlayerMeta != null) 
	{
		FTangoSession session = FApp.MetaManager.GetSession();
        FTangoAuth currentUserAuth = FApp.AuthManager.ActiveAuth;
        
		// Skips the nickname step once the active auth is device-ID based and the session reports
		// an account was created.
		if (currentUserAuth != null && session != null && currentUserAuth.AuthSystemIsAny(TangoMeta.AuthSystem.DeviceID) && session.FlagsIsAny(eTangoSessionFlags.Analytics_AccountCreated))
		{
			AdvanceToNextFlowStateOrCloseDialog();
		}
    }
	break;
}
}
/// <summary>
/// Ignored while a nickname request is pending; SetWaitingForNicknameResponse and
/// ClearWaitingForNicknameResponse drive the button directly instead.
/// </summary>
protected void ShowAdvanceButton(bool show)
{
if(mWaitingForNicknameResponse == true)
	return;

mAdvanceButton.Enable(show, false);
}
/// <summary>
/// Disables the advance button first. Welcome and GetNickname rely on HandleUpdate to turn it back
/// on, while Cards and Heroes get a 0.5 second delayed re-enable below.
/// </summary>
protected void SetState(States newState)
{
ShowAdvanceButton(false);
float delay = 0.5f;
switch(newState)
{
case States.Welcome:
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "Welcome1");
mNicknameNode.Unparent(); // Remove nickname
mBackground.Visible = false; // Hide background
if(FApp.MetaManager != null)
{
	var session = FApp.MetaManager.GetSession();
	if(session != null && session.IsSerenityAccount)
	{
		mLoginButton.Unparent();
	}
}
break;
case States.GetNickname:
	string reason;
	// If the player already has a valid name, the step is skipped. The return bypasses the mState
	// and button-text updates, which the nested advance has already made for the following step.
	if(FApp.PlayerMeta != null && !string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) && TangoMeta.FPlayerMeta.IsValidUsername(FApp.PlayerMeta.UserFriendlyName, out reason)) {
	// Has a valid nickname, just move on
	AdvanceToNextFlowStateOrCloseDialog();
	return; // Stop
	}
	AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "Welcome2");
	
	mBackground.Visible = true; // Show background
	if(FApp.PlayerMeta != null && !string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName))
	{
		mNicknameTextEntry.SetText(FApp.PlayerMeta.UserFriendlyName, false);
	}
	// The node is shown with its text field removed, so the player first sees the instructions and
	// the new-nickname button. Under FConfig.UseSteam there is no such button, so the prefilled
	// entry text is what gets submitted.
	mNicknameNode.SetParent(mDialog); // Add the nickname
	mNicknameTextBackground.Unparent();
	mNicknameTextEntry.Unparent();
break;
case States.Cards:
	AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "Welcome3");
	mNicknameNode.Unparent();
break;

case States.Heroes:
	AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "Welcome4");
	mNicknameNode.Unparent();
break;
}
if(newState != States.GetNickname && newState != States.Welcome)
{
var sequence = new FEntityActionSequence(new FEntityActionDelay(delay, false), new FEntityActionCallMethod(delegate() { ShowAdvanceButton(true); }, false));
AddAction(sequence);
}
// The localization key is built from the enum name, for example "PageBlade.Welcome.Cards.Button".
mAdvanceButton.SetText(FLoc.GetString("PageBlade.Welcome." + newState + ".Button", false));
mState = newState;
}
protected void HandleScreenColliderRelease(FUICollider collider, FTouch touch)
{
if(mAdvanceButton.OnStage && mAdvanceButtonIdle == true)
{
mAdvanceButtonIdle = false;
mAdvanceButton.RemoveAllActions();
// Bounce sequence: scale to 1.25, back to 1, to 1.2, back to 1, for 0.4 seconds in total, then
// re-arm the idle flag.
mAdvanceButton.AddAction(new FEntityActionSequence(
new FEntityActionTweenPropertyToFloat(0.12f, "Scale", 1.25f, GoEaseType.ExpoOut),
new FEntityActionTweenPropertyToFloat(0.08f, "Scale", 1.0f, GoEaseType.ExpoOut),
new FEntityActionTweenPropertyToFloat(0.12f, "Scale", 1.2f, GoEaseType.ExpoOut),
new FEntityActionTweenPropertyToFloat(0.08f, "Scale", 1.0f, GoEaseType.ExpoOut),
new FEntityActionCallMethod(delegate() { mAdvanceButtonIdle = true; }, false)));
}
}
protected void HandleAdvanceButton(FUIButton button, FTouch touch)
{
FApp.SoundManager.PlaySoundSet("UIButtonSpindle");
// In the nickname step the button submits the name; advancing then waits for the server result.
if(mState == States.GetNickname)
	SetNickname();
else
	AdvanceToNextFlowStateOrCloseDialog();
}
/// <summary>
/// Dequeues the front step. When the queue is empty it shows the load screen, unless the connection
/// is embedded, and updates the welcome and start-game flags from GetLastFTUEFinished before
/// closing.
/// </summary>
protected void AdvanceToNextFlowStateOrCloseDialog()
{
if(mFlowStates.Count > 0)
{
var nextState = mFlowStates[0];
mFlowStates.RemoveAt(0);
SetState(nextState);
}
else
{
if(!FApp.MetaConnection.IsEmbedded)
{
FApp.HUD.ShowLoadScreen(string.Empty, string.Empty, (System.Action)null);
}
if(FApp.PlayerMeta != null)
{
int hasFlagsAndName = 0;
int finishedFtue = FApp.GetLastFTUEFinished(out hasFlagsAndName);
// A value above -1 clears the page's need-to-show-welcome flag; otherwise the game is marked as
// starting.
if(finishedFtue > -1)
{
FApp.HUD.PageBlade.NeedToShowWelcomeDialog = false;
}
else
{
FApp.IsStartingGame = true; // Start the scener
}
}
CloseDialog();
}
}
/// <summary>
/// Swaps the button out for the editable field, gives the field focus and changes the instructions
/// text.
/// </summary>
protected void HandleNewNicknameButton(FUIButton button, FTouch touch)
{
mNewNicknameButton.Unparent();
mNicknameTextBackground.SetParent(mNicknameNode);
mNicknameTextEntry.SetParent(mNicknameNode);
mNicknameTextEntry.ApplyWantFocus();
mNicknameInstructions.Text = FLoc.GetString("PageBlade.Welcome.NicknameInstructionsDifferentNickname", false);
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PressNewNicknameButton");
MarkDirtyRecursive();
}
/// <summary>
/// Registers UserChanged for a successful login, sets ThrowawayLocalProgress on the email page,
/// then pushes that page.
/// </summary>
protected void HandleLoginButton(FUIButton button, FTouch touch)
{
FApp.HUD.PageEmail.AddLoginSuccessAction(UserChanged);
FApp.SoundManager.PlaySoundSet("UIButton");
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PressHaveAccountButton");
FApp.HUD.PageEmail.ThrowawayLocalProgress = true;
FApp.HUD.PushPage(FApp.HUD.PageEmail);
}

public override bool HandleInput()
{
// Return in the nickname step submits the name; returning true consumes the input.
if(mState == States.GetNickname && Input.GetKeyDown(KeyCode.Return) == true)
	{ SetNickname(); FApp.SoundManager.PlaySoundSet("UIButton"); return true; }
return false;
}
/// <summary>
/// Returns true when the name matches the stored one or a request was started. Returns false when
/// MetaManager is missing, the entry is empty, or client-side validation rejects the name.
/// </summary>
protected bool SetNickname()
{
// If the player name already exists on the server and the player hits enter, it still checks it client side, and eventually presents an error at the server
// This code is designed to bypass the check and just reuse it if it matches the client data.
if(FApp.PlayerMeta != null && !string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) && mNicknameTextEntry.Text == FApp.PlayerMeta.UserFriendlyName)
{
	AdvanceToNextFlowStateOrCloseDialog();
	return true;
}
// Set before validation, so it remains set even when the name is rejected below.
FApp.IsStartingGame = true;
if(FApp.MetaManager != null && mNicknameTextEntry != null && !string.IsNullOrEmpty(mNicknameTextEntry.Text)) {
string name = mNicknameTextEntry.Text;
string reason = string.Empty;
// Client-side validation runs only without FConfig.UseSteam; reason is a localization key shown on
// the generic error page.
if(!FConfig.UseSteam && !TangoMeta.FPlayerMeta.IsValidUsername(name, out reason)) {
	FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(reason, false));
	return false;
}
// Remove-then-add keeps repeated submissions from stacking handlers; both are removed again on
// success.
FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnUsernameSuccess;
FApp.MetaManager.PlayerMetaStateReceivedEvent += OnUsernameSuccess;
if (FApp.MetaConnection != null)
{
FApp.MetaConnection.ConnectionFailedEvent -= OnConnectionFailed;
FApp.MetaConnection.ConnectionFailedEvent += OnConnectionFailed;
}
SetWaitingForNicknameResponse();
// When logged in, the nickname is sent directly. Otherwise the code connects and starts an auth
// attempt carrying the name, chosen by the active auth's system; with no active auth, only Connect
// runs.
if(FApp.MetaConnection.IsLoggedIn) {
	AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "CallSetNickname", mNicknameTextEntry.Text);
	FApp.MetaConnection.SendSetNickname(mNicknameTextEntry.Text);
}
else {
	FApp.MetaConnection.Connect();
	if(FApp.AuthManager.ActiveAuth != null)
{
	if(FConfig.UseSteam)
	{
	if(FApp.AuthManager.ActiveAuth.AuthSystemIsAny(TangoMeta.AuthSystem.Steam))
	{
		FApp.AuthManager.AttemptSteamCreateAuth(mNicknameTextEntry.Text);
	}
	}
	else
	{
	if(FApp.AuthManager.ActiveAuth.AuthSystemIsAny(TangoMeta.AuthSystem.Serenity))
	{
		FApp.AuthManager.AttemptSerenityAuth(mNicknameTextEntry.Text);
	}
	else
	{
		FApp.AuthManager.AttemptDeviceAuthNoSerenity(mNicknameTextEntry.Text);
	}
	}
}
}
return true;
}
return false;
}
/// <summary>
/// Reads the result the session holds. A missing result is treated as success, so a player-meta
/// update without nickname data still advances the flow.
/// </summary>
protected void OnUsernameSuccess()
{
FTangoSession session = null;
if(FApp.MetaManager != null)
session = FApp.MetaManager.GetSession();
TangoMeta.FNicknameResultData resultData = null;
if(session != null)
resultData = session.NicknameResultData;
// If null, assume default success and create a result data
if(resultData == null)
{
resultData = new TangoMeta.FNicknameResultData();
resultData.Status = TangoMeta.NicknameResultStatus.Success;
}
HandleNicknameResult(resultData);
}
/// <summary>
/// Turns a connection failure into a Fail_NotConnected result so it shares the error handling
/// below.
/// </summary>
protected void OnConnectionFailed()
{
TangoMeta.FNicknameResultData resultData = new TangoMeta.FNicknameResultData();
resultData.Status = TangoMeta.NicknameResultStatus.Fail_NotConnected;
HandleNicknameResult(resultData);
}

/// <summary>
/// Clears the waiting state first, so every branch re-enables the buttons and removes the spinner.
/// </summary>
protected void HandleNicknameResult(TangoMeta.FNicknameResultData resultData)
{
ClearWaitingForNicknameResponse();
if (resultData == null) {
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.Fail_Error.ToString());
FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.Unknown", false));
return;
}
if(resultData.Status == TangoMeta.NicknameResultStatus.Success) {
// Success
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.Success.ToString());
if(FApp.PlayerMeta != null)
FApp.PlayerMeta.SetUserName(resultData.SuggestedName);
FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnUsernameSuccess;
if (FApp.MetaConnection != null)
{
FApp.MetaConnection.ConnectionFailedEvent -= OnConnectionFailed;
}
AdvanceToNextFlowStateOrCloseDialog();
}
else if(resultData.Status == TangoMeta.NicknameResultStatus.Fail_NameTaken) {
// Name of the account is taken
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.Fail_NameTaken.ToString());
// Clearing the field makes HandleUpdate disable the advance button until a new name is typed.
FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NameTaken", false));
if(mNicknameTextEntry != null)
mNicknameTextEntry.SetText(string.Empty, false);
}
else if(resultData.Status == TangoMeta.NicknameResultStatus.Fail_NameRestricted) {
// Nickname is contains words that aren't allowed
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.Fail_NameRestricted.ToString());
FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NameRestricted", false));
if(mNicknameTextEntry != null)
mNicknameTextEntry.SetText(string.Empty, false);
}
else if(resultData.Status == TangoMeta.NicknameResultStatus.Fail_NotConnected) {
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.Fail_NotConnected.ToString());
FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NotConnected", false));
if(mNicknameTextEntry != null)
mNicknameTextEntry.SetText(string.Empty, false);
}
else if(resultData.Status == TangoMeta.NicknameResultStatus.Fail_Forbidden) {
// Either the device has already been used to create an account or it's an invalid device retrying an already connected account
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.Fail_Forbidden.ToString());
// Fail_Forbidden shows no error; it advances the flow only if the dialog is still on the Welcome
// step.
mLoginButton.Unparent(); // They already have an account, get rid of the button to retreat back to a different account
if(mState == States.Welcome)
AdvanceToNextFlowStateOrCloseDialog();
}
else {
// Unknown error
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.Fail_Error.ToString());
FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.Unknown", false));
}
}
/// <summary>
/// The login button is toggled only while it is on stage, since other paths unparent it.
/// </summary>
protected void SetWaitingForNicknameResponse()
{
if(mAdvanceButton != null) {
mAdvanceButton.Enable(false);
}
if(mLoginButton != null && mLoginButton.OnStage) {
mLoginButton.Enable(false);
}
mWaitingForNicknameResponse = true;
// The spinner is docked against mBackground while being parented to mDialog.
if(mSpinner == null) {
mSpinner = new FUISpinner();
if(mSpinner != null) {
mSpinner.InitializeSpinner();
mSpinner.SetParent(mDialog);
mSpinner.DockInside(mBackground, InnerDock.Bottom, new Vector2(96, 96), new Vector2(0, 30));
}
}
MarkDirtyRecursive();
}
protected void ClearWaitingForNicknameResponse()
{
mWaitingForNicknameResponse = false;
if(mAdvanceButton != null)
mAdvanceButton.Enable(true);
if(mLoginButton != null && mLoginButton.OnStage)
mLoginButton.Enable(true);
if(mSpinner != null) {
FNode.Cleanup(mSpinner);
mSpinner = null;
}
MarkDirtyRecursive();
}
/// <summary>
/// True only while the text field is parented and on stage, which happens after the new-nickname
/// button is pressed.
/// </summary>
public bool IsTextEntryOn()
{
if(mNicknameTextEntry == null)
	return false;
return mNicknameTextEntry.OnStage;
}
/// <summary>
/// Guarded so the main-menu area, close sound, transition and complete callbacks happen once per
/// stage visit.
/// </summary>
protected void CloseDialog()
{
if(mCloseCalled == true)
	return;
mCloseCalled = true;
FPregameSceneManager.ActivateArea("MainMenu");
FApp.SoundManager.PlaySoundSet("UIButtonClose");
TransitionOut(mDialog);
if(mCompleteEvent != null)
	mCompleteEvent.Invoke();
AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "WelcomeDialogClosed");
}

/// <summary>
/// Runs after a login from the email page. If the flow should continue, the login button is removed
/// for Serenity or Steam auth; otherwise the dialog transitions out and the welcome flow is marked
/// complete.
/// </summary>
public void UserChanged()
{
if(ContinueFlow()) // We're still active, continue the flow
{
	if(FApp.AuthManager.ActiveAuth.AuthSystemIsAny(TangoMeta.AuthSystem.Serenity, TangoMeta.AuthSystem.Steam)) // Remove login if it's already an email account
		mLoginButton.Unparent();
}
else // We're done here, just close the dialog
{
	TransitionOut(mDialog);
	FApp.PlayerMeta.CompleteForcedFlowProgress(TangoMeta.FlowProgress.WelcomeFlow);
}
}
/// <summary>
/// A negative result from GetLastFTUEFinished means the flow continues. Otherwise it sets
/// WelcomeDialogShown as a side effect and returns false.
/// </summary>
protected bool ContinueFlow()
{
int flagsAndName = 0;
int finishedFtue = FApp.GetLastFTUEFinished(out flagsAndName);
if(finishedFtue < 0)
	return true;
//Passed-in PlayerMetaData doesn't seem to have been updated with this value, just need it set so it doesn't continue to show up when we log back in.
FApp.HUD.PageBlade.WelcomeDialogShown = true;
return false;
}
/// <summary>
/// True when the player meta exists but its name is empty or fails IsValidUsername.
/// </summary>
protected bool CheckChooseNameFlow()
{
if(FApp.PlayerMeta == null)
	return false;
string reason;
bool hasCustomName = !string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) && TangoMeta.FPlayerMeta.IsValidUsername(FApp.PlayerMeta.UserFriendlyName, out reason);
if(!hasCustomName)
	return true;
return false;
}
}
