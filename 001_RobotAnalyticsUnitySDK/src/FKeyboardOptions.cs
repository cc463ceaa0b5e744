using UnityEngine;

/// <summary>
/// How the on-screen or app keyboard opened for a text entry behaves.
/// </summary>
public struct FKeyboardOptions
{
	public TouchScreenKeyboardType KeyboardType;
	public bool Autocorrect;
	public bool Multiline;
	public bool Secure;

	public static FKeyboardOptions Default
	{
		get { return new FKeyboardOptions { KeyboardType = TouchScreenKeyboardType.Default, Autocorrect = true }; }
	}

	public static FKeyboardOptions DefaultEmail
	{
		get { return new FKeyboardOptions { KeyboardType = TouchScreenKeyboardType.EmailAddress }; }
	}

	public static FKeyboardOptions DefaultPassword
	{
		get { return new FKeyboardOptions { KeyboardType = TouchScreenKeyboardType.Default, Secure = true }; }
	}
}
