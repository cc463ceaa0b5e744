namespace Xsolla
{
/// <summary>
/// String validator: Validate checks the input, and GetErrorMsg supplies the message to show.
/// </summary>
public interface IValidator
{
	bool Validate(string s);

	string GetErrorMsg();
}
}
