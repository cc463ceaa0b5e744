namespace Xsolla
{
/// <summary>
/// Builds an object from a SimpleJSON node and returns it as IParseble for the caller to cast.
/// </summary>
public interface IParseble
{
	IParseble Parse(SimpleJSON.JSONNode rootNode);
}
}
