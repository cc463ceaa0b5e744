using System;

/// <summary>
/// Text entry of the guild creation page: tells its page when the text changes, so the last
/// name or tag check is dropped, and when the player leaves the entry, so the text is checked.
/// </summary>
public class FGuildTextEntry : FTextEntry
{
	protected event Action mInputChanged;
	protected event Action mCheck;

	public FGuildTextEntry(string name, string font, float fontSize, HorizSide justificationX, VertSide justificationY, int maxInputLength)
		: base(name, font, fontSize, justificationX, justificationY, maxInputLength)
	{
	}

	public void AddInputChangedEvent(Action d)
	{
		mInputChanged -= d;
		mInputChanged += d;
	}

	public void AddCheckEvent(Action d)
	{
		mCheck -= d;
		mCheck += d;
	}

	public override void HandleKeyInput(string input)
	{
		string before = Text;
		base.HandleKeyInput(input);
		if (Text != before && mInputChanged != null)
		{
			mInputChanged();
		}
	}

	public override void HandleLoseFocus()
	{
		base.HandleLoseFocus();
		if (mCheck != null)
		{
			mCheck();
		}
	}
}
