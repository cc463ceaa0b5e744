// Stand-in for the Unity engine's animation components: clips hold no curves (none is shipped), only a name, length and wrap mode; states run their time each frame.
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
		Dictionary<string, AnimationState> mStates = new Dictionary<string, AnimationState>();
		Dictionary<string, AnimationClip> mClips = new Dictionary<string, AnimationClip>();

		// the default clip: the first one added
		public AnimationClip clip;

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				return name != null && mStates.TryGetValue(name, out state) ? state : null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return mStates.Values.GetEnumerator();
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in mStates.Values)
				{
					if (state.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			mClips[newName] = clip;
			mStates[newName] = new AnimationState { name = newName, length = clip.length, wrapMode = clip.wrapMode };
			if (this.clip == null)
			{
				this.clip = clip;
			}
		}

		public AnimationClip GetClip(string name)
		{
			AnimationClip found;
			return mClips.TryGetValue(name, out found) ? found : null;
		}

		public int GetClipCount()
		{
			return mClips.Count;
		}

		// plays the state and stops the others; a state already playing goes on from where it is
		public bool Play(string animation)
		{
			AnimationState played = this[animation];
			if (played == null)
			{
				return false;
			}
			foreach (AnimationState state in mStates.Values)
			{
				if (state != played)
				{
					state.enabled = false;
					state.time = 0f;
					state.weight = 0f;
				}
			}
			if (!played.enabled)
			{
				played.time = 0f;
			}
			played.enabled = true;
			played.weight = 1f;
			return true;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		// there are no poses to blend, so a cross fade is a play
		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void Stop()
		{
			foreach (AnimationState state in mStates.Values)
			{
				state.enabled = false;
				state.time = 0f;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		// applies the states' poses: clips hold none
		public void Sample()
		{
		}

		// runs the playing states' time: a Once clip stops and rewinds at its end, ClampForever holds there, Loop and PingPong go on
		internal void Advance(float deltaTime)
		{
			foreach (AnimationState state in mStates.Values)
			{
				if (!state.enabled)
				{
					continue;
				}
				state.time += deltaTime * state.speed;
				if (state.wrapMode == WrapMode.ClampForever)
				{
					state.time = Mathf.Min(state.time, state.length);
				}
				else if (state.wrapMode != WrapMode.Loop && state.wrapMode != WrapMode.PingPong && state.time >= state.length)
				{
					state.enabled = false;
					state.time = 0f;
				}
			}
		}

		// a copy gets states of its own
		internal override void ResetForClone()
		{
			Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
			foreach (KeyValuePair<string, AnimationState> pair in mStates)
			{
				AnimationState s = pair.Value;
				states[pair.Key] = new AnimationState { name = s.name, enabled = s.enabled, time = s.time, speed = s.speed, length = s.length, weight = s.weight, wrapMode = s.wrapMode };
			}
			mStates = states;
			mClips = new Dictionary<string, AnimationClip>(mClips);
		}
	}

	public struct AnimatorStateInfo
	{
		internal string mName;
		public float normalizedTime;
		public float length;

		public bool IsName(string name)
		{
			// Compares only with the exact string last passed to Play in this stub; Unity also
			// matches the state by its layer-qualified name.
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
			// normalizedTime and length are always 0 in this stub, unlike Unity, which reports the
			// playing state's progress and length.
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

		/// <summary>
		/// Ignored in this stub; Unity sets the trigger parameter, which stays set until a
		/// transition consumes it.
		/// </summary>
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

		/// <summary>
		/// The shader is dropped in this stub; Unity's Material uses it as its shader.
		/// </summary>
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
			// material and sharedMaterial give the same object in this stub, while Unity's
			// material getter hands back a copy owned by this renderer.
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

	// no on-screen keyboard on this machine: an open one takes the player's typed text (Backspace deletes,
	// Return finishes it, Escape cancels it)
	public class TouchScreenKeyboard
	{
		static readonly List<TouchScreenKeyboard> sOpen = new List<TouchScreenKeyboard>();

		public static bool visible { get { return false; } }

		public string text;
		public bool done { get; private set; }
		public bool wasCanceled { get; private set; }

		public bool active
		{
			get { return sOpen.Contains(this); }
			set
			{
				sOpen.Remove(this);
				if (value)
				{
					sOpen.Add(this);
				}
			}
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			return new TouchScreenKeyboard { text = text ?? string.Empty, active = true };
		}

		internal static void Type(string typed, bool escape)
		{
			foreach (TouchScreenKeyboard keyboard in sOpen.ToArray())
			{
				foreach (char c in typed)
				{
					if (c == '\n')
					{
						keyboard.done = true;
						keyboard.active = false;
						break;
					}
					keyboard.text = c == '\b' ? (keyboard.text.Length > 0 ? keyboard.text.Substring(0, keyboard.text.Length - 1) : keyboard.text) : keyboard.text + c;
				}
				if (escape && keyboard.active)
				{
					keyboard.wasCanceled = true;
					keyboard.active = false;
				}
			}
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
		/// <summary>
		/// Nothing in this stub sets current, while Unity sets it to an EventSystem when one is
		/// enabled.
		/// </summary>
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
