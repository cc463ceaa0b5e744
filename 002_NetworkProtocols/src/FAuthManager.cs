using System;
using System.Text;
using UnityEngine;
using TangoMeta;
using TangoMeta.Messages;

public enum AuthState
{
	None,
	WaitingForUser,
	Authenticating,
	Provisional,
	Authenticated,
	AuthenticationFailed
}

public enum LogoutOutcome
{
	Success,
	Failed,
	TimedOut
}

/// <summary>
/// Owns and manages app logic for signing in with Serenity credentials or through Device + Steam auth.
/// Communicates with the server and passes appropriate information in TangoAuth objects via FTangoSession.
/// </summary>
public class FAuthManager
{
	// Events

	/// <summary>
	/// Fired after successful call to FAuthManager.CheckAuthentication
	/// </summary>
	public event Action<FTangoAuth> AuthenticatedEvent;

	/// <summary>
	/// Fired when the authentication state changes
	/// </summary>
	public event Action<AuthState> AuthenticationStateChangedEvent;

	/// <summary>
	/// Fired after attempted logout
	/// </summary>
	public event Action<LogoutOutcome> LogOutResultEvent;

	// API
	public bool TooManySteamAttempts { get { return mSteamAttemptCount > cMaxSteamAttempts; } }

	//auth state
	public AuthState State 
	{ 
		get 
		{ 
			return mState;
		}
		set
		{
			// The events fire only on a real change, so setting the same state twice notifies
			// listeners once.
			if (value != mState)
			{
				mState = value;
				FireStateEvent();
			}
		}
	}

	/// <summary>
	/// Slots to fill in with player data for authentication
	/// </summary>
	public FTangoAuth ActiveAuth { get { return mAuth; } }

	/// <summary>
	/// Create an initial auth token
	/// </summary>
	public FAuthManager()
	{
		mAuth = new FTangoAuth();
		SetHardwarePlatformOnTangoAuth(mAuth);
	}

	/// <summary>
	/// The platform is always set to AndroidGooglePlay, whatever the build runs on.
	/// </summary>
	public void SetHardwarePlatformOnTangoAuth(FTangoAuth auth)
	{
		// Removed reliance on platform dependent defines (UNITY_ANDROID) for TangoMeta Version and platform mismatches.
		// I'd like Windows-TangoMeta-dll combinations to connect in the editor.
		// Also I'd like iOS-TangoMeta-dll combinations to connect in Xcode and Android-Tango-dll in debug builds.

		if (auth == null)
		{
			return;
		}

		// Try and Zero this out first to catch a later change.
		auth.HardwarePlatform = TangoMeta.HardwarePlatform.None;
		
		// Default to Android.
		auth. HardwarePlatform = TangoMeta.HardwarePlatform.Android;
	}

	/// <summary>
	/// Called from FPluginRelay when a new socket is established. 
	/// </summary>
	public void OnHaveSocket()
	{
		// Steam builds authenticate with a Steam ticket; all other builds go on to the device or
		// email path below.
		if (FConfig.UseSteam)
		{
			//on steam we are good to go 
			AttemptSteamAuth(false);
		}
		else
		{
			//auth
			bool bHackSerenity = true; // Always use serenity

			//# Auth -- what to send.
			if (FApp.MetaConnection.RequiresSerenityAuth || (bHackSerenity && FApp.MetaConnection.AllowSerenityAuth))
			{
				//generate a device auth token(unique identifier for this client)
				if (mAuth == null || string.IsNullOrEmpty(mAuth.DeviceId) == true)
				{
					mAuth = new FTangoAuth();
					SetHardwarePlatformOnTangoAuth(mAuth);
					mAuth.AuthSystem = TangoMeta.AuthSystem.DeviceID;
					FillTangoAuthClientFields(mAuth);
				}
			}
			else if (FApp.MetaConnection.SupportsHackMetaEmailAuth)
			{
				if (mAuth == null || string.IsNullOrEmpty(mAuth.HackMetaEmailAddress))
				{
					//if empty, re-prompt user for an email address to use
					if (string.IsNullOrEmpty(FApp.PlayerData.EmailAddress))
					{
						// Keeps a reconnect from stacking a second email page while the player is
						// still being asked.
						if (FApp.HUD.PageEmail.OnStage == false) //if already on stage don't push again
						{
							FApp.HUD.PushPage(FApp.HUD.PageEmail, true, false);
							FApp.HUD.PageEmail.SetCanCancel(false);
							FApp.HUD.PageEmail.SetNoPassword();
							State = AuthState.WaitingForUser;
						}
					}
					else
					{
						mAuth = new FTangoAuth();
						SetHardwarePlatformOnTangoAuth(mAuth);
						FillTangoAuthClientFields(mAuth);
						mAuth.AuthSystem = TangoMeta.AuthSystem.HackMeta;
						mAuth.HackMetaEmailAddress = FApp.PlayerData.EmailAddress;
						mAuth.SessionToken = FApp.MetaConnection.LastSessionToken;
					}
				}
			}
			// This runs even while waiting for user input; AttemptAuth sends nothing while the
			// auth system is None.
			AttemptAuth();
		}
	}

    /// <summary>
    /// MonoBehaviour::Update
    /// </summary>
    public void OnUpdate()
    {
        // Logout is reported as timed out once 15 seconds pass with no server reply; clearing the
        // start time makes this fire once only.
        if (mLogoutStarted.HasValue &&
            mLogoutStarted < (DateTime.UtcNow - sLogOutTimeout))
        {
            mLogoutStarted = null;
            if (LogOutResultEvent != null)
            {
                LogOutResultEvent(LogoutOutcome.TimedOut);
            }
        }
    }

    /// <summary>
    /// Backup the active auth object (contains logged in state)
    /// </summary>
    public void BackupActiveAuth()
	{
		// Stores a copy, so later changes to the active auth leave the backup as it was.
		mAuthBackup = new FTangoAuth(mAuth);
	}

	/// <summary>
	/// Restore the backup object on failed login
	/// </summary>
	public void RestoreActiveAuthBackup()
	{
		// Afterwards mAuth can be null if no backup was made.
		mAuth = mAuthBackup;
		mAuthBackup = null;
	}

	/// <summary>
	/// Clear the backup auth object
	/// </summary>
	public void ClearActiveAuthBackup()
	{
		mAuthBackup = null;
	}

	protected void FillTangoAuthClientFields(FTangoAuth auth)
	{
		if (auth == null)
		{
			return;
		}

		auth.DeviceId = FApp.PlayerData.GetUniqueIdentifier();
		auth.AreNotificationsEnabled = FLocalNotifications.AreNotificationsEnabled();
		auth.Model = SystemInfo.deviceModel;
		auth.OS = SystemInfo.operatingSystem;
		auth.Language = FLoc.UILanguage;
		// The store is always reported as Google, matching the fixed hardware platform.
		auth.Store = "Google";
		auth.UserAcquisitionID = AppsFlyer.getAppsFlyerId();
	}

	protected void FillSteamTicket(FTangoAuth auth)
	{
		//add steam ticket
		if (FConfig.UseSteam)
		{
			Facepunch.Steamworks.Auth.Ticket ticket = FApp.SteamManager.SteamClient.Auth.GetAuthSessionTicket();

			if (ticket != null)
			{
				auth.SteamTicket = ticket.Data;
			}
		}
	}

	/// <summary>
	/// Called when an auth attempt fails for some reason, like password was wrong, or opens the UI to ask for email/password
	/// for a first time login 
	/// </summary>
	/// <param name="username"></param>
	public void AttemptSerenityAuth(string username)
	{
		//overwrite the backup auth, if it's there, with the new login data
		//we want this new login data used if we are logging out
		string email = mAuth.SerenityEmail;
		string password = mAuth.SerenityPassword;
		mAuth = new FTangoAuth();
		SetHardwarePlatformOnTangoAuth(mAuth);
		FillTangoAuthClientFields(mAuth);
		mAuth.Username = username;

		mAuth.SerenityEmail = email;
		mAuth.SerenityPassword = password;
		mAuth.AuthSystem = TangoMeta.AuthSystem.Serenity;

		AttemptAuth();
	}

	/// <summary>
	/// Called when an auth attempt fails for some reason, like password was wrong, or opens the UI to ask for email/password
	/// for a first time login 
	/// </summary>
	/// <param name="refreshTicket"></param>
	public void AttemptSteamAuth(bool refreshTicket)
	{
		if(FApp.SteamManager.IsReady)
		{

			// An existing ticket is reused unless refreshTicket is set, and only new tickets count
			// toward the attempt limit.
			if (mAuth == null ||  
				mAuth.SteamTicket == null || mAuth.SteamTicket.Length == 0 || 
				refreshTicket)
			{
				Facepunch.Steamworks.Auth.Ticket ticket = FApp.SteamManager.SteamClient.Auth.GetAuthSessionTicket();

				if (ticket != null)
				{
					byte[] steamTicket = ticket.Data;
					mAuth = new FTangoAuth();
					mAuth.AuthSystem = TangoMeta.AuthSystem.Steam;
					mAuth.SteamTicket = steamTicket;
					SetHardwarePlatformOnTangoAuth(mAuth);
					FillTangoAuthClientFields(mAuth);
					mSteamAttemptCount++;
				}
			}

			AttemptAuth();
		}
	}


	public void AttemptSteamCreateAuth(string username)
	{
		Facepunch.Steamworks.Auth.Ticket ticket = FApp.SteamManager.SteamClient.Auth.GetAuthSessionTicket();

		if (ticket != null)
		{
			mAuth = new FTangoAuth();
			mAuth.AuthSystem = TangoMeta.AuthSystem.SteamCreate;
			// This asks Steam for a second ticket rather than using the one checked above.
			mAuth.SteamTicket = FApp.SteamManager.SteamClient.Auth.GetAuthSessionTicket().Data;;
			mAuth.Username = username;
			SetHardwarePlatformOnTangoAuth(mAuth);
			FillTangoAuthClientFields(mAuth);

			AttemptAuth();
		}
		else
		{
			FCoreUtil.Warning("What to do?");
		}
	}


	public void AttemptDeviceAuthNoSerenity(string username)
	{
		mAuth = new FTangoAuth();
		SetHardwarePlatformOnTangoAuth(mAuth);
		mAuth.AuthSystem = TangoMeta.AuthSystem.DeviceOnlyID;
		FillTangoAuthClientFields(mAuth);
		mAuth.Username = username;

		AttemptAuth();
	}

	protected void ProvisionallyAuthenticate()
	{
		State = AuthState.Provisional;
	}

	/// <summary>
	/// Uses the current TangoAuth, but assigns it the new email, password and auth system settings to essentially
	/// create a login with either email-password (Serenity) or steam id + email (linking)
	/// </summary>
	/// <param name="email"></param>
	/// <param name="password"></param>
	public void CreateSerenityAccount(string email, string password)
	{
		if (String.IsNullOrEmpty(email) || String.IsNullOrEmpty(password))
		{
			return;
		}

		FTangoAuth auth = new FTangoAuth();
		SetHardwarePlatformOnTangoAuth(auth);
		FillTangoAuthClientFields(auth);
		FillSteamTicket(auth);
		auth.AuthSystem = TangoMeta.AuthSystem.Serenity; 

		auth.SerenityEmail = email;
		auth.SerenityPassword = password;
		auth.SessionToken = FApp.MetaConnection.LastSessionToken;

		FApp.MetaConnection.SendCreateSerenityAccountToServer(auth);
	}

	public void AttemptAuth()
	{
		// Nothing is sent while there is no auth or the auth system is None.
		if (mAuth != null && mAuth.AuthSystem != AuthSystem.None)
		{
			FApp.MetaConnection.SendAuthToServer(mAuth);
		}
	}

    /// <summary>
    /// Begin signout process by sending message to the server.
    /// </summary>
    public bool LogOut()
    {
        // The start time is set before sending, so OnUpdate can time out a logout whose message
        // never got a reply.
        mLogoutStarted = DateTime.UtcNow;

        RequestLogOut message = new RequestLogOut();
        message.DeviceId = FApp.PlayerData.GetUniqueIdentifier();
        return FApp.MetaConnection.SendMessageToServer(message);
    }

    /// <summary>
    /// Response to the Logout request, indicating that player has been logged out.
    /// Server does not actually log player out, but indicates a deactivation of virtual property.
    /// </summary>
    public void ResultLoggedOutHandler(BaseMessage message)
	{
        // Clearing the timer first keeps a reply near the deadline from raising both a TimedOut
        // and a result event.
        mLogoutStarted = null;
        ResponseLogOut resultMessage = message as ResponseLogOut;
        bool didLogOut = false;
		// A reply that is not a ResponseLogOut counts as a failed logout rather than throwing.
		if (resultMessage == null)
		{
			FCoreUtil.Warning("Invalid ResponseLogOut received from server");
        }
        else
        {
            didLogOut = resultMessage.DidLogOut;
        }

        if (didLogOut)
		{
			//clear out the auth
			mAuth = null;

			//and the email
			FApp.PlayerData.EmailAddress = null;
			FApp.PlayerData.Save();

			//reset the state
			State = AuthState.None;

			//disconnect
			FApp.MetaConnection.Disconnect();
		}

        if (LogOutResultEvent != null)
        {
            LogoutOutcome outcome = didLogOut ? LogoutOutcome.Success : LogoutOutcome.Failed;
            LogOutResultEvent(outcome);
        }
	}

	public void AttemptCanAuth()
	{
		if (mAuth.AuthSystem != AuthSystem.None)
		{
			FApp.MetaConnection.SendCanAuthToServer(mAuth);
		}
	}

	public void OnConnected(FTangoSession session)
	{
		if (session != null)
		{
			mAuth.SessionToken = session.SessionToken; //copy it here, it's private in FTangoSession so can't just copy object
		}
	}

	/// <summary>
	/// After a successful connect to the server, and the server returns a successful authentication response
	/// we call this to handle the result
	/// </summary>
	/// <returns>True if a signal to the server should be sent to signal we have completed authentication </returns>
	public bool HandleSessionResult(FTangoSession session)
	{
		if (session == null)
		{
			State = AuthState.AuthenticationFailed;
			return false; //do not signal completed, failure, right?
		}

		//notification check
		if (session.Status == eTangoAuthStatus.Provisional)
		{
			ProvisionallyAuthenticate();

			if (session.NicknameResultData != null)
			{
				FApp.MetaConnection.HandleSetNicknameResult(session.NicknameResultData);
			}

			return false; //this is a failure to log in but we want to return and not do anything, because otherwise we would force the user into a username chooser popup right now
		}

		if (FConfig.UseSteam)
		{
			//A Steam auth attempt, either login or create
			if (mAuth.AuthSystemIsAny(TangoMeta.AuthSystem.Steam, TangoMeta.AuthSystem.SteamCreate))
			{
				if (session.Status == eTangoAuthStatus.Success)
				{
					//in this case, it worked
					mSteamAttemptCount = 0;
				}
				else if (session.Status == eTangoAuthStatus.SteamProvisional)
				{
					ProvisionallyAuthenticate();
					// A Steam provisional session returns true, unlike the generic provisional
					// case above.
					return true;
				}
				else if (session.Status == eTangoAuthStatus.SteamAccessLevel)
				{
					FCoreUtil.Warning("Session establishment not successful - status '" + session.Status + "'  message '" + session.Message + "'");
					State = AuthState.AuthenticationFailed;
					return false; //do not signal completed, failure
				}
				else if (session.Status == eTangoAuthStatus.SerenityCannotLinkAccounts)
				{
					//A Steam auth attempt to link to a tango account tied to a serenity account will result in this status.
					string strTitle = FLoc.GetString("SteamLinkSerenityAccount.Failed.Title");
					string strBody = FLoc.GetString("SteamLinkSerenityAccount.Failed.Body");
					FApp.HUD.PageEmail.SetBadCredentials();
					FApp.HUD.OpenOkDialog(strTitle, strBody);
					return false;
				}
                else if (session.Status == eTangoAuthStatus.Failed_PlayerBanned)
                {
                    FApp.HUD.PageEmail.ShowBadAccountCredentials();
                    return false;
                }
				else if (session.Status == eTangoAuthStatus.Failed_NoAccountFoundForSerenityAccount)
				{
					FCoreUtil.Log("Session establishment failed, Did not find a tango account for the serenity account: " + session.Message);
					// A missing account turns the next attempt into a Steam account creation that
					// uses the Steam username.
					mAuth.AuthSystem = TangoMeta.AuthSystem.SteamCreate;
					mAuth.Username = FApp.SteamManager.SteamClient.Username;
					State = AuthState.AuthenticationFailed;
					return false; //do not signal completed, failure
				}
				else 
				{
					// An unhandled status falls through to Authenticated below.
					FCoreUtil.Warning("FAuthManager.HandleSessionResult - Unhandled Status '{0}' in UseSteam=true, AuthSystemIsAny(Steam, SteamCreate) path", session.Status);
				}
			}	
			else if (mAuth.AuthSystemIsAny(TangoMeta.AuthSystem.Serenity))
			{
				//A Serenity auth attempt in Steam Mode will encounter these cases
				if (session.Status == eTangoAuthStatus.Failed_PlayerBanned)
				{
					//Bad Serenity Username/Password
					FApp.HUD.PageEmail.ShowBadAccountCredentials();
					return false;
				}	
				else 
				{
					FCoreUtil.Warning("FAuthManager.HandleSessionResult - Unhandled Status '{0}' in UseSteam=true, AuthSystemIsAny(Serenity) path", session.Status);
				}
			}	
		}
		else
		{
            if (session.Status == eTangoAuthStatus.Failed_PlayerBanned)
            {
                //Bad Serenity Username/Password
                FApp.HUD.PageEmail.ShowBadAccountCredentials();

                //For Serenity we are no longer authenticated with Serenity, so revert to device-only device auth.
                mAuth = new FTangoAuth();
                SetHardwarePlatformOnTangoAuth(mAuth);
                mAuth.AuthSystem = TangoMeta.AuthSystem.DeviceID;
                FillTangoAuthClientFields(mAuth);

                return false;
            }

			bool bSerenityDefault = false;
			//Some error codes mean we should ask for Serenity.
			if (session.Status == eTangoAuthStatus.Failed_DeviceIDNotFound)
			{
				bSerenityDefault = FApp.MetaConnection.RequiresSerenityAuth;
			}

			//Handle asking for Serenity Auth.
			if ( bSerenityDefault || session.Status == eTangoAuthStatus.CredentialsMissing)
			{
				FApp.HUD.PushPage(FApp.HUD.PageEmail, true, false);
				FApp.HUD.PageEmail.SetCanCancel(false);
				return false; //do not signal completed, failure
				//NOTE - success may be forced by the user skipping Serenity's credential entry.
			}
			//A Device auth attempt - unknown device with no linked account.
			else if (session.Status == eTangoAuthStatus.Failed_DeviceIDNotFound && FApp.MetaConnection.AllowSerenityAuth )
			{
				if (mAuth.AuthSystem == TangoMeta.AuthSystem.DeviceID)
				{
					ProvisionallyAuthenticate(); //Treat device auth as success and tell FMetaConnection to respond with a serenity auth.
					return true;
				}
				// A non-device attempt that gets AccessLevel retries right away as
				// DeviceNoSerenity.
				FApp.AuthManager.AttemptDeviceAuthNoSerenity(null); 
				return false; //but keep trying the other way!
			}
			else if (session.Status == eTangoAuthStatus.Failed_NoAccountFoundForSerenityAccount)
			{
				//Auth succeeded, but there's a bad user name.
				State = AuthState.AuthenticationFailed;
				return false; 
			}


			//Handle the case where the name is assigned late in the handshake process.
			if (mAuth.AuthSystem == TangoMeta.AuthSystem.DeviceID && session.NicknameResultData != null)
			{
				// Only an accepted nickname is passed on; any other nickname status is ignored and
				// sign-in still succeeds.
				if (session.NicknameResultData.Status == NicknameResultStatus.Success)
				{
					FApp.MetaConnection.HandleSetNicknameResult(session.NicknameResultData);
				}
               
			}
            
        }
        
		//otherwise we are good to go 
		State = AuthState.Authenticated;

		return true;
	}

	/// <summary>
	/// Callback with the current authentication information 
	/// </summary>
	/// <param name="callback"></param>
	public void CheckAuthentication(Action<FTangoAuth> callback)
	{
		// The callback gets the live auth object, not a copy.
		if (mAuth.AuthSystem != AuthSystem.None && callback != null)
		{
			callback(mAuth);
		}
	}

	/// <summary>
	/// Store that the email this player has used to setup their account, for relogin when needed 
	/// </summary>
	/// <param name="emailAddress"></param>
	public void AddHackMetaEmailAddress(string emailAddress)
	{
		mAuth.HackMetaEmailAddress = emailAddress;
		// Email is OR-ed into the flags, so the auth system can hold several values and fall to
		// the default case in GetAccountText.
		mAuth.AuthSystem |= TangoMeta.AuthSystem.HackMeta;
	}

    /// <summary>
    /// Adds the serenity information to the Auth. 
    /// Can add "Serenity" or Steam based logins.
    /// </summary>
    /// <param name="emailAddress"></param>
    /// <param name="password"></param>
    /// <param name="authSystem"></param>
    public void AddSerenityEmailAddress(string emailAddress, string password, AuthSystem authSystem = AuthSystem.Serenity)
	{
		FillTangoAuthClientFields(mAuth);
		mAuth.SerenityEmail = emailAddress;
		mAuth.SerenityPassword = password;
		mAuth.AuthSystem = authSystem; //don't OR with existing, because Serenity is always just Serenity, since they could hit escape and launch the game with hack_meta auth unexpectedly
	}

    public string GetAccountText()
	{
		string text;
		if (mAuth == null || State == AuthState.None)
		{
			text = "Not authenticated";
		}
		else
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0} ({1})", State.ToString(), mAuth.AuthSystem.ToString());

			// Player Name
			if (FApp.PlayerMeta != null)
			{
				if (!string.IsNullOrEmpty(FApp.PlayerMeta.UserName))
				{
					sb.AppendFormat(" ({0})", FApp.PlayerMeta.UserName);
				}
				else
				{
					sb.Append(" (NO NAME!!!)");
				}
			}

			// Serenity info.
			string serenityAcct = "Not Serenity";
			if (FApp.MetaManager != null)
			{
				FTangoSession session = FApp.MetaManager.GetSession();
				if (session != null && session.IsSerenityAccount)
				{
					serenityAcct = "Serenity";
				}
			}
			sb.AppendFormat(" ({0})", serenityAcct);

			switch (mAuth.AuthSystem)
			{
			case TangoMeta.AuthSystem.DeviceID:
			case TangoMeta.AuthSystem.DeviceOnlyID:
				sb.AppendFormat("\n{0}", mAuth.DeviceId);

				if (FApp.PlayerData != null && !string.IsNullOrEmpty(FApp.PlayerData.EmailAddress))
				{
					sb.AppendFormat("\n(Last Email={0})", FApp.PlayerData.EmailAddress);
				}
				break;

			case TangoMeta.AuthSystem.HackMeta: //Mobile Dev Login
				sb.AppendFormat("\n{0}", mAuth.HackMetaEmailAddress);
				break;

			case TangoMeta.AuthSystem.Serenity:
				sb.AppendFormat("\n{0}", mAuth.SerenityEmail);
				break;

			default:
			{
				sb.Append(")");
				break;
			}
			}

			text = sb.ToString();
		}

		return text;
	}

	// Private members

	private const int cMaxSteamAttempts = 5;

	/// <summary>
	/// 15 seconds.
	/// </summary>
	private static readonly TimeSpan sLogOutTimeout = new TimeSpan(0, 0, 15); 

	protected AuthState mState;

	protected FTangoAuth mAuth;
	protected FTangoAuth mAuthBackup;

    protected DateTime? mLogoutStarted;

	//Count full auth requests.
	private int mSteamAttemptCount = 0;

	// Utility
	protected void FireStateEvent()
	{
		if (AuthenticationStateChangedEvent != null)
		{
			AuthenticationStateChangedEvent(mState);
		}

		// AuthenticatedEvent follows the general state event and fires only when the new state is
		// Authenticated.
		if (mState == AuthState.Authenticated)
		{
			if (AuthenticatedEvent != null)
			{
				AuthenticatedEvent(mAuth);
			}
		}
	}
}
