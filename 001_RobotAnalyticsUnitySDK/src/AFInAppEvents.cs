/// <summary>
/// AppsFlyer predefined in-app event names
/// </summary>
public class AFInAppEvents
{
	/// <summary>
	/// Being const, each of these strings is copied into every assembly that reads it when that
	/// assembly is compiled, so changing a value here needs those callers rebuilt before the new
	/// string is used.
	/// </summary>
	public const string PURCHASE = "af_purchase";
	public const string APP_OPENED = "af_app_opened";
	public const string LOGIN = "af_login";
	public const string FTUE_INTRO_COMPLETED = "af_ftue_intro_completed";
	public const string FTUE_COUNCIL_COMPLETED = "af_ftue_council_completed";
	public const string LEVEL2 = "af_level_2";
	public const string LEVEL3 = "af_level_3";
	public const string LEVEL4 = "af_level_4";
	public const string LEVEL5 = "af_level_5";
	public const string LEVEL6 = "af_level_6";
	/// <summary>
	/// These five keys are plain strings like the ones above, and nothing in this class tells them
	/// apart from them or checks how a caller uses them.
	/// </summary>
	public const string CONTENT_TYPE = "af_content_type";
	public const string CONTENT_ID = "af_content_id";
	public const string CURRENCY = "af_currency";
	public const string REVENUE = "af_revenue";
	public const string IS_SANDBOX = "af_is_sandbox";
}
