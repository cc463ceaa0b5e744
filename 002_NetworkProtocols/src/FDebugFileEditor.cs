using System;
using System.IO;

/// <summary>
/// Debug tool: opens a text file (such as the user config) in the app keyboard page and writes the
/// edited text back when the edit is accepted.
/// </summary>
public static class FDebugFileEditor
{
	public static void Show(string path, string title)
	{
		string text = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		FKeyboardOptions options = FKeyboardOptions.Default;
		options.Multiline = true;
		FApp.HUD.PageKeyboard.OpenKeyboard((accepted, newText) =>
		{
			if (accepted)
			{
				File.WriteAllText(path, newText);
				FCoreUtil.Log(title + ": " + path);
			}
		}, options, text, title);
	}
}
