/// <summary>
/// An interface for any object that can resolve <see cref="FReplaceString"/>'s within a <see cref="string"/> using object variables to replace.
/// </summary>
public interface IResolveDefines
{
	/// <summary>
	/// Resolves any <see cref="FReplaceString"/>'s within a <see cref="string"/> using object variables to replace.
	/// </summary>
	/// <returns>The modified string with object dependant values replaced.</returns>
	/// <param name="value">Value.</param>
	string ResolveDefines(string value);
}
