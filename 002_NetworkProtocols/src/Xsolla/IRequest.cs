using System.Collections;
using System.Collections.Generic;

namespace Xsolla
{
/// <summary>
/// Network request contract: Prepare takes the sandbox flag and parameters and returns an IRequest
/// to call Execute on, which yields an IEnumerator that can run as a Unity coroutine.
/// </summary>
public interface IRequest
{
	IRequest Prepare(bool isSandbox, Dictionary<string, object> requestParams);

	IEnumerator Execute();
}
}
