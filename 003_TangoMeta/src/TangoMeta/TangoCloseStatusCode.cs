namespace TangoMeta
{
	/// <summary>
	/// Ushort-backed. Values are implicit ordinals, starting with None at 0.
	/// </summary>
	public enum TangoCloseStatusCode : ushort
	{
		None,
		AuthenticationFailure,
		NewSession,
		HelloError,
		Maintenance,
		BuildMismatch,
		AuthenticationTimeout,
		AuthLock, // hit multiple bad authentication attempts, get locked out
		PlayerBanned,
		SessionInvalidated,
		NicknameInUse,
		AuthNotAccepted,
	}
}
