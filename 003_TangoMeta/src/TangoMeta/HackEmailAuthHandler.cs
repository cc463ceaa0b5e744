/*
 * Authenticates by looking up the account linked to the email address in the auth message,
 * creating and linking a new account when none exists, and returns the resulting session.
 */
using TangoSim;

namespace TangoMeta {
	public class HackEmailAuthHandler : IAuthHandler {
		protected ITangoMetaDatabase mDatabase;

		public HackEmailAuthHandler(ITangoMetaDatabase database) {
			mDatabase = database;
		}

		// isAuthLock: The reason the auth lock check failed (also indicates if it failed)
		// hasStatusMessage: Whether there is a message to show the user about the failure.
		// message: The message to show the user, might be a translation key in the format "#key#".
		public void CheckForAuthLockAndStatusMessage(out bool isAuthLock, out bool hasStatusMessage, out string message) {
			// Always reports no auth lock and an empty message.
			isAuthLock = false;
			hasStatusMessage = false;
			message = "";
		}

		public FTangoSession Handle(FTangoAuth auth) {

			var session = new FTangoSession();

			var account = mDatabase.LookupAccountByHackEmailAddress(auth.HackMetaEmailAddress);
			if (account == null) {
				// Create
				if (auth.Username == null) {
					// Writes the generated name back into the incoming auth object, so the caller
					// sees it afterwards.
					auth.Username = $"User {FRandom.Generic.NextInt()}";
				}
				// The nickname result data is stored on the session even if account creation
				// returns null.
				account = mDatabase.CreateAccount(auth.Username, NicknameSource.User, out var nicknameResultData);
				session.NicknameResultData = nicknameResultData;
				if (account != null) {
					// AccountId is set only when linking succeeds; otherwise the session keeps its
					// default AccountId.
					if (mDatabase.LinkHackEmailAddressToAccount(account, auth.HackMetaEmailAddress)) {
						session.AccountId = account.AccountId;
					}
				}
			} else {
				session.AccountId = account.AccountId;
			}
			session.Status = eTangoAuthStatus.Success;
			session.SessionAuthSystem = AuthSystem.HackMeta;
			return session;
		}

		/// <summary>
		/// Always returns null.
		/// </summary>
		public FTangoSession CreateSerenityAccount(FTangoAuth auth) {
			// NA
			return null;
		}

		/// <summary>
		/// Always returns null.
		/// </summary>
		public FTangoSession CanAuth(FTangoAuth auth) {
			// Can't determine at this stage.
			return null;
		}

	}
}
