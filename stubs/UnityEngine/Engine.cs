// Stand-in for the Unity player's engine side: the frame step the player stand-in calls, sending the MonoBehaviour messages.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The one entry of the player loop: Engine.Step(deltaTime) runs one frame (Start, Update, Invoke,
	/// coroutines, LateUpdate, camera post-render, OnGUI, end-of-frame coroutines, deferred Destroy) and
	/// returns false once Application.Quit has been called. Engine.TypeText hands typed text to Input.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<GameObject> GameObjects = new List<GameObject>();
		static readonly List<Behaviour> sBehaviours = new List<Behaviour>();
		static readonly List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
		static readonly Stopwatch sClock = Stopwatch.StartNew();
		static readonly object sTypedLock = new object();
		static string sTypedText = string.Empty;
		static Vector2? sMousePosition;
		static bool sMouseButton;
		static Touch? sTouch;

		internal static bool sQuitRequested;

		public static bool QuitRequested { get { return sQuitRequested; } }

		internal static float RealTime { get { return (float)sClock.Elapsed.TotalSeconds; } }

		internal struct PendingInvoke
		{
			public string MethodName;
			public float Time;
			public float RepeatRate;

			public PendingInvoke(string methodName, float time, float repeatRate)
			{
				MethodName = methodName;
				Time = time;
				RepeatRate = repeatRate;
			}
		}

		/// <summary>Text typed since the last frame (a console line arrives with its '\n'); Input reads it next frame.</summary>
		public static void TypeText(string text)
		{
			lock (sTypedLock)
			{
				sTypedText += text;
			}
		}

		/// <summary>
		/// Where the mouse is (screen pixels, origin bottom left) and whether its left button is held, from
		/// the next frame on: the frame the button goes down GetMouseButtonDown(0) is true, the frame it goes
		/// up GetMouseButtonUp(0). A press and a release need a frame each.
		/// </summary>
		public static void SetMouse(Vector2 position, bool buttonDown)
		{
			lock (sTypedLock)
			{
				sMousePosition = position;
				sMouseButton = buttonDown;
			}
		}

		/// <summary>
		/// One finger touching at the position (screen pixels, origin bottom left) in the phase, for the next
		/// frame only: Input.touchCount is 1 then and 0 afterwards until the next call. As in the engine, the
		/// mouse follows the touch (its position, and button 0 down from Began until Ended or Canceled).
		/// </summary>
		public static void SetTouch(Vector2 position, TouchPhase phase)
		{
			lock (sTypedLock)
			{
				sTouch = new Touch { fingerId = 0, position = position, phase = phase, tapCount = 1 };
			}
		}

		public static bool Step(float deltaTime)
		{
			string typed;
			Vector2? mousePosition;
			bool mouseButton;
			Touch? touch;
			lock (sTypedLock)
			{
				typed = sTypedText;
				sTypedText = string.Empty;
				mousePosition = sMousePosition;
				mouseButton = sMouseButton;
				sMousePosition = null;
				touch = sTouch;
				sTouch = null;
			}
			Time.BeginFrame(deltaTime);
			Input.BeginFrame(typed, mousePosition, mouseButton, touch);

			Behaviour[] behaviours = sBehaviours.ToArray();
			foreach (Behaviour b in behaviours)
			{
				if (b.mLive && !b.mStarted)
				{
					b.mStarted = true;
					Send(b, "Start");
				}
			}
			foreach (Behaviour b in behaviours)
			{
				if (b.mLive && b.mStarted)
				{
					Send(b, "Update");
				}
			}
			foreach (Behaviour b in behaviours)
			{
				MonoBehaviour mb = b as MonoBehaviour;
				if (mb != null && !mb.mDestroyed)
				{
					RunInvokes(mb);
					RunCoroutines(mb, false);
				}
			}
			foreach (Behaviour b in behaviours)
			{
				Animation animation = b as Animation;
				if (animation != null && animation.mLive)
				{
					animation.Advance(Time.deltaTime);
				}
			}
			foreach (Behaviour b in behaviours)
			{
				if (b.mLive && b.mStarted)
				{
					Send(b, "LateUpdate");
				}
			}
			foreach (Behaviour b in behaviours)
			{
				Camera camera = b as Camera;
				if (camera != null && camera.mLive)
				{
					foreach (Component c in camera.gameObject.mComponents.ToArray())
					{
						if (c is MonoBehaviour && ((MonoBehaviour)c).mLive)
						{
							Send((MonoBehaviour)c, "OnPostRender");
						}
					}
				}
			}
			Event.current = new Event(EventType.Repaint);
			foreach (Behaviour b in behaviours)
			{
				if (b.mLive && b is MonoBehaviour)
				{
					Send(b, "OnGUI");
				}
			}
			foreach (Behaviour b in behaviours)
			{
				MonoBehaviour mb = b as MonoBehaviour;
				if (mb != null && !mb.mDestroyed)
				{
					RunCoroutines(mb, true);
				}
			}
			RunDestroyQueue();

			if (sQuitRequested)
			{
				foreach (Behaviour b in sBehaviours.ToArray())
				{
					Send(b, "OnApplicationQuit");
				}
				return false;
			}
			return true;
		}

		static void RunInvokes(MonoBehaviour mb)
		{
			if (mb.mInvokes.Count == 0 || !mb.gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (PendingInvoke invoke in mb.mInvokes.ToArray())
			{
				if (invoke.Time > Time.time)
				{
					continue;
				}
				int index = mb.mInvokes.IndexOf(invoke);
				if (index < 0)
				{
					continue;
				}
				if (invoke.RepeatRate > 0f)
				{
					mb.mInvokes[index] = new PendingInvoke(invoke.MethodName, invoke.Time + invoke.RepeatRate, invoke.RepeatRate);
				}
				else
				{
					mb.mInvokes.RemoveAt(index);
				}
				Send(mb, invoke.MethodName);
			}
		}

		static void RunCoroutines(MonoBehaviour mb, bool endOfFrame)
		{
			if (mb.mCoroutines.Count == 0)
			{
				return;
			}
			foreach (Coroutine c in mb.mCoroutines.ToArray())
			{
				if (c.IsReady(endOfFrame))
				{
					c.Advance();
				}
			}
		}

		static void RunDestroyQueue()
		{
			for (int i = 0; i < sDestroyQueue.Count; i++)
			{
				if (sDestroyQueue[i].Value <= Time.time)
				{
					Object o = sDestroyQueue[i].Key;
					sDestroyQueue.RemoveAt(i--);
					o.DestroyNow();
				}
			}
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			sDestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void Register(Behaviour b)
		{
			sBehaviours.Add(b);
		}

		internal static void Unregister(Behaviour b)
		{
			sBehaviours.Remove(b);
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (!sMethods.TryGetValue(key, out m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
				{
					foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						int count = candidate.GetParameters().Length;
						if (candidate.Name == name && count <= 1 && (m == null || count == 0))
						{
							m = candidate;
						}
					}
				}
				sMethods[key] = m;
			}
			return m;
		}

		// Sends a message to one behaviour; an exception is logged and the frame goes on, as in the engine.
		internal static void Send(Behaviour b, string message)
		{
			if (!(b is MonoBehaviour))
			{
				return;
			}
			MethodInfo m = FindMethod(b.GetType(), message);
			if (m == null || m.GetParameters().Length != 0)
			{
				return;
			}
			try
			{
				object result = m.Invoke(b, null);
				if (result is System.Collections.IEnumerator && message == "Start")
				{
					((MonoBehaviour)b).StartCoroutine((System.Collections.IEnumerator)result);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}

	public static class Time
	{
		static float sTime;
		static float sUnscaledTime;
		static float sDeltaTime;
		static float sUnscaledDeltaTime;
		static int sFrameCount;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 0.3333333f;

		public static float time { get { return sTime; } }
		public static float deltaTime { get { return sDeltaTime; } }
		public static float unscaledTime { get { return sUnscaledTime; } }
		public static float unscaledDeltaTime { get { return sUnscaledDeltaTime; } }
		public static float timeSinceLevelLoad { get { return sTime; } }
		public static float realtimeSinceStartup { get { return Engine.RealTime; } }
		public static int frameCount { get { return sFrameCount; } }

		internal static void BeginFrame(float delta)
		{
			sFrameCount++;
			sUnscaledDeltaTime = delta;
			sUnscaledTime += delta;
			sDeltaTime = delta * timeScale;
			sTime += sDeltaTime;
		}
	}
}
