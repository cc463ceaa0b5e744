/// <summary>
/// An interface for any object that can resolve <see cref="FReplaceString"/>'s within a <see cref="string"/> using stateful game variables.
/// </summary>
public interface IResolveRuntimeValue
{
	/// <summary>
	/// Resolves any <see cref="FReplaceString"/>'s within a <see cref="string"/> using game variables from <see cref="FContext"/> or other systems.
	/// </summary>
	/// <returns>The modified string with no <see cref="FReplaceString"/>'s within.</returns>
	/// <param name="value">Value.</param>
	string ResolveRuntime(string value);
}
