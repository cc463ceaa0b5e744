/// <summary>
/// Whether a rewarded video can be played now (FPageIronSourceVideoBackground.GetIronSourceVideoStatus),
/// and if not, the first reason found.
/// </summary>
public enum IronSourceVideoStatus
{
	Available,
	NotAvailable_Error,
	NotAvailable_FeatureLocked,
	NotAvailable_WrongPlatform,
	NotAvailable_InPreGame,
	NotAvailable_HasVideoToClaim,
	NotAvailable_NetworkUnavailable,
	NotAvailable_DailyLimitReached,
	NotAvailable_InCooldown,
	NotAvailable_AlreadyOnStage
}
