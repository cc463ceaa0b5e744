/// <summary>
/// Interface for objects which may need to do some work to dispose themselves when disposing in unsafe code like Update (NGUI) or on an async event.
/// </summary>
public interface IDelayedDispose
{
	/// <summary>
	/// Called when we are safe to actually <see cref="System.IDisposable.Dispose"/>.
	/// </summary>
	void DelayedDispose();
}
