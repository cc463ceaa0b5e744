namespace Xsolla
{
/// <summary>
/// Radio-style option that can be selected or deselected, typically one of a group.
/// </summary>
public interface IRadioButton
{
	void Select();

	void Deselect();
}
}
