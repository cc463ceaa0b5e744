// Stand-in for the Unity engine's animation components: clips are not shipped, so states only keep their values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public class AnimationState
	{
		public string name;
		public bool enabled;
		public float time;
		public float speed = 1f;
		public float length;
		public float weight;
		public WrapMode wrapMode;

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> mStates = new Dictionary<string, AnimationState>();

		// no clips are loaded, so no state is found
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				return mStates.TryGetValue(name, out state) ? state : null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return mStates.Values.GetEnumerator();
		}
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime;
		public float length;
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;

		public void SetTextureOffset(string name, Vector2 value)
		{
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] materials = new Material[0];
	}

	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7
	}

	public class TouchScreenKeyboard
	{
		// no on-screen keyboard on this machine
		public static bool visible { get { return false; } }
	}
}

namespace UnityEngine
{
	// the platform's achievements service: no player is signed in on this machine
	public static class Social
	{
		public static void ReportProgress(string achievementID, double progress, System.Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }

		// no pointer on this machine
		public bool IsPointerOverGameObject()
		{
			return false;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}
	}
}
