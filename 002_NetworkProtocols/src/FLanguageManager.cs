/// <summary>
/// Sizes of text-holding UI for the current UI language. The UI's point sizes are authored for the
/// default language's fonts, so a size passes unchanged unless a language font says otherwise.
/// </summary>
public static class FLanguageManager
{
	public static float ModifyPointSize(float pointSize)
	{
		return pointSize;
	}
}
