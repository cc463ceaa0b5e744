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

		// applies the states' poses: there are no clips
		public void Sample()
		{
		}
	}

	public struct AnimatorStateInfo
	{
		internal string mName;
		public float normalizedTime;
		public float length;

		public bool IsName(string name)
		{
			return mName == name;
		}
	}

	// no controller is loaded: the animator keeps the state last played and its parameters
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> mBools = new Dictionary<string, bool>();
		string mState;

		public float speed = 1f;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { mName = mState };
		}

		public void Play(string stateName)
		{
			mState = stateName;
		}

		public void SetBool(string name, bool value)
		{
			mBools[name] = value;
		}

		public void SetTrigger(string name)
		{
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> mProperties = new Dictionary<string, object>();

		public Color color = Color.white;
		public Texture mainTexture;
		public int renderQueue = 2000;

		public Material(Shader shader)
		{
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			mProperties[name + "_ST"] = value;
		}

		public void SetColor(string name, Color value)
		{
			mProperties[name] = value;
		}

		public void SetFloat(string name, float value)
		{
			mProperties[name] = value;
		}

		public void SetVector(string name, Vector4 value)
		{
			mProperties[name] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			mProperties[name] = value;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] materials = new Material[0];
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		public int lightmapIndex = -1;
		public Vector4 lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);

		public Material material
		{
			get { return materials.Length > 0 ? materials[0] : null; }
			set { materials = new Material[] { value }; }
		}

		public Material sharedMaterial
		{
			get { return material; }
			set { material = value; }
		}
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

	// no on-screen keyboard on this machine: an opened one shows nothing and is never finished
	public class TouchScreenKeyboard
	{
		public static bool visible { get { return false; } }

		public string text;
		public bool active;
		public bool done { get { return false; } }
		public bool wasCanceled { get { return false; } }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			return new TouchScreenKeyboard { text = text, active = true };
		}
	}
}

namespace UnityEngine
{
	// the platform's achievements service: no player is signed in on this machine
	// no platform sign-in on this machine: the local user is never authenticated and nothing is loaded
	public static class Social
	{
		public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();
		public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string achievementID, double progress, System.Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public static void LoadAchievements(System.Action<SocialPlatforms.IAchievement[]> callback)
		{
			callback(new SocialPlatforms.IAchievement[0]);
		}

		public static void ShowAchievementsUI()
		{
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

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; }
		bool completed { get; }
	}

	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(System.Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}

	public class LocalPlayer : ILocalUser
	{
		public bool authenticated { get { return false; } }

		public void Authenticate(System.Action<bool> callback)
		{
			callback(false);
		}
	}

	public class Local : ISocialPlatform
	{
		readonly LocalPlayer mLocalUser = new LocalPlayer();

		public ILocalUser localUser { get { return mLocalUser; } }
	}
}
