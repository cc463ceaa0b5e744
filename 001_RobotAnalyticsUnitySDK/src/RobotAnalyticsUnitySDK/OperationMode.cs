using UnityEngine;

namespace RobotAnalyticsUnitySDK
{
	/// <summary>
	/// Sandbox is 0, so an unset mode defaults to Sandbox.
	/// </summary>
	public enum OperationMode
	{
		Sandbox,	//Use this mode during development to test the SDK
		Production	//Submit only bonafide data to Robot servers
	}
}
