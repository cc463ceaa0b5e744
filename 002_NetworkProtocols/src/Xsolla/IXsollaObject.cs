namespace Xsolla
{
/// <summary>
/// Object identified by a key and labelled by a display name.
/// </summary>
public interface IXsollaObject
{
	string GetKey();

	string GetName();
}
}
