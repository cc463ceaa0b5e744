// Stand-in for the Unity engine's old built-in networking (Network, NetworkView, BitStream): no session ever runs, so nothing is sent or received.
namespace UnityEngine
{
	public static class Network
	{
		public static double time { get { return Time.realtimeSinceStartup; } }
	}

	public class NetworkView : Behaviour
	{
	}

	public struct NetworkMessageInfo
	{
		public double timestamp;
	}

	public class BitStream
	{
		public bool isReading { get { return false; } }

		public void Serialize(ref Vector3 value)
		{
		}

		public void Serialize(ref Quaternion value)
		{
		}
	}
}
