namespace Xsolla
{
/// <summary>
/// Payment form element contract: accept a value, show an error message, and report whether its
/// content is valid.
/// </summary>
public interface IMethodFormElem
{
	void SetError(string pErrorMsg);

	void Setvalue(object pValue);

	bool isValid();
}
}
