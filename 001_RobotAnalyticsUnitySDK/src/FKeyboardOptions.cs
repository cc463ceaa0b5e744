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
}
