/// <summary>
/// Names of the UI sound sets played through FSoundManager.PlaySoundSet.
/// </summary>
public static class FSoundSetNames
{
	public const string UIButton = "UIButton";
	public const string UIButtonClose = "UIButtonClose";
	public const string UIFail = "UIFail";
}
