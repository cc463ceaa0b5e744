// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour and MonoBehaviour with their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int sNextInstanceID = 1;

		string mName = string.Empty;
		readonly int mInstanceID;
		internal bool mDestroyed;

		public Object()
		{
			mInstanceID = sNextInstanceID++;
		}

		public virtual string name
		{
			get { return mName; }
			set { mName = value; }
		}

		public int GetInstanceID()
		{
			return mInstanceID;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		// Destruction happens at the end of the frame (or after t seconds), as in the engine.
		public static void Destroy(Object obj, float t)
		{
			if (obj != null)
			{
				Engine.QueueDestroy(obj, t);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj != null)
			{
				obj.DestroyNow();
			}
		}

		/// <summary>
		/// The allowDestroyingAssets argument is ignored in this stub, so the object is destroyed
		/// either way. Unity refuses to destroy an asset with DestroyImmediate unless that flag is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			DestroyImmediate(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// one scene only: nothing is unloaded
		}

		internal virtual void DestroyNow()
		{
			mDestroyed = true;
		}

		/// <summary>
		/// A null original fails here with a NullReferenceException from the CloneObject call.
		/// Unity throws an ArgumentException saying the object to instantiate is null.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			return original.CloneObject(null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)original.CloneObject(null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)original.CloneObject(parent);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T clone = (T)original.CloneObject(null);
			Transform t = clone is GameObject ? ((GameObject)(Object)clone).transform : (clone is Component ? ((Component)(Object)clone).transform : null);
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Instantiate<Object>(original, position, rotation);
		}

		internal virtual Object CloneObject(Transform parent)
		{
			return (Object)MemberwiseClone();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] found = FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.GameObjects)
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.mComponents)
				{
					if (type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			return found.ToArray();
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.mDestroyed;
			bool bNull = (object)b == null || b.mDestroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object))
			{
				return false;
			}
			return this == o;
		}

		public override int GetHashCode()
		{
			return mInstanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		readonly Transform mTransform;
		bool mActiveSelf = true;
		bool mIsPrefabAsset;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			Engine.GameObjects.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		// a loaded prefab: inactive and out of the scene; its copies start active
		internal void MakePrefabAsset()
		{
			mIsPrefabAsset = true;
			mActiveSelf = false;
			Engine.GameObjects.Remove(this);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (mDestroyed || !mActiveSelf)
				{
					return false;
				}
				Transform parent = mTransform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value)
			{
				return;
			}
			mActiveSelf = value;
			RefreshActiveState();
		}

		// Sends Awake / OnEnable / OnDisable to each behaviour in this tree whose state changed.
		internal void RefreshActiveState()
		{
			foreach (Component c in mComponents.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					b.RefreshLiveState();
				}
			}
			foreach (Transform child in mTransform.mChildren.ToArray())
			{
				child.gameObject.RefreshActiveState();
			}
		}

		/// <summary>
		/// This stub only compares the strings, so a tag that was never defined just gives false.
		/// Unity throws for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string value)
		{
			return tag == value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.mGameObject = this;
			mComponents.Add(c);
			Behaviour b = c as Behaviour;
			if (b != null)
			{
				Engine.Register(b);
				b.RefreshLiveState();
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
			{
				if (!c.mDestroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in mComponents)
			{
				if (!c.mDestroyed && c is T)
				{
					list.Add((T)(object)c);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			list.AddRange(GetComponents<T>());
			foreach (Transform child in mTransform.mChildren)
			{
				child.gameObject.CollectInChildren(list, includeInactive);
			}
		}

		/// <summary>
		/// The walk checks every object up to the root, inactive ones included. Unity's
		/// parameterless GetComponentInParent only returns a component found on an active
		/// GameObject.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = mTransform; t != null; t = t.parent)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		/// <summary>Calls the named method on every behaviour of this object and its active children, with the argument when the method takes one.</summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>())
			{
				for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), x => x.Name == methodName && x.GetParameters().Length <= 1);
					if (m != null)
					{
						received = true;
						m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { parameter });
						break;
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver");
			}
		}

		// a shape with its mesh, renderer and collider (nothing is drawn)
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// The MeshFilter gets a new, empty Mesh here, not the built-in shape mesh that Unity
			// assigns to a primitive.
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			go.AddComponent<MeshRenderer>();
			if (type == PrimitiveType.Sphere)
			{
				go.AddComponent<SphereCollider>();
			}
			else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder)
			{
				go.AddComponent<CapsuleCollider>();
			}
			else if (type == PrimitiveType.Cube)
			{
				go.AddComponent<BoxCollider>();
			}
			else
			{
				go.AddComponent<MeshCollider>();
			}
			return go;
		}

		/// <summary>
		/// Only the whole name is compared, so a name containing slashes is not followed down the
		/// hierarchy as a path, as Unity does. The first active match in Engine.GameObjects order
		/// is returned.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.GameObjects)
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (mDestroyed)
			{
				return;
			}
			foreach (Transform child in mTransform.mChildren.ToArray())
			{
				child.gameObject.DestroyNow();
			}
			foreach (Component c in mComponents.ToArray())
			{
				c.DestroyNow();
			}
			mTransform.SetParent(null, false);
			mTransform.mDestroyed = true;
			mDestroyed = true;
			Engine.GameObjects.Remove(this);
		}

		internal override Object CloneObject(Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(map);
			clone.name = name + "(Clone)";
			if (mIsPrefabAsset)
			{
				clone.mActiveSelf = true;
			}
			// references inside the copied tree point at the copies, as the engine does
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Value is Component && !(pair.Value is Transform))
				{
					RemapFields(pair.Value, map);
				}
			}
			clone.mTransform.SetParent(parent, false);
			clone.RefreshActiveState();
			return clone;
		}

		GameObject CloneTree(Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(name);
			clone.layer = layer;
			clone.tag = tag;
			clone.mActiveSelf = mActiveSelf;
			map[this] = clone;
			map[mTransform] = clone.mTransform;
			clone.mTransform.localPosition = mTransform.localPosition;
			clone.mTransform.localRotation = mTransform.localRotation;
			clone.mTransform.localScale = mTransform.localScale;
			foreach (Component c in mComponents)
			{
				if (c is Transform || c.mDestroyed)
				{
					continue;
				}
				Component copy = c.CopyForClone(clone);
				clone.mComponents.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in mTransform.mChildren)
			{
				GameObject childClone = child.gameObject.CloneTree(map);
				childClone.mTransform.SetParent(clone.mTransform, false);
			}
			return clone;
		}

		static void RemapFields(object target, Dictionary<Object, Object> map)
		{
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Object value = f.GetValue(target) as Object;
					Object mapped;
					if ((object)value != null && map.TryGetValue(value, out mapped))
					{
						f.SetValue(target, mapped);
					}
				}
			}
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject != null ? mGameObject.transform : null; } }

		public override string name
		{
			get { return mGameObject != null ? mGameObject.name : base.name; }
			set { if (mGameObject != null) mGameObject.name = value; else base.name = value; }
		}

		public string tag
		{
			get { return mGameObject.tag; }
			set { mGameObject.tag = value; }
		}

		public bool CompareTag(string value) { return mGameObject.CompareTag(value); }
		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

		internal virtual Component CopyForClone(GameObject owner)
		{
			// MemberwiseClone copies every field, private and non-serialized ones included.
			// Unity's Instantiate copies only serialized fields. GameObject.RemapFields then
			// redirects any field of a non-Transform component that points into the copied tree,
			// serialized or not.
			Component copy = (Component)MemberwiseClone();
			copy.mGameObject = owner;
			return copy;
		}

		internal override Object CloneObject(Transform parent)
		{
			GameObject clone = (GameObject)mGameObject.CloneObject(parent);
			int index = mGameObject.mComponents.IndexOf(this);
			return clone.mComponents[index];
		}

		internal override void DestroyNow()
		{
			if (mDestroyed)
			{
				return;
			}
			mDestroyed = true;
			if (mGameObject != null)
			{
				mGameObject.mComponents.Remove(this);
			}
		}
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;
		internal bool mAwoken;
		internal bool mLive;
		internal bool mStarted;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled != value)
				{
					mEnabled = value;
					RefreshLiveState();
				}
			}
		}

		public bool isActiveAndEnabled { get { return mLive; } }

		internal override Component CopyForClone(GameObject owner)
		{
			Behaviour copy = (Behaviour)base.CopyForClone(owner);
			copy.mAwoken = false;
			copy.mLive = false;
			copy.mStarted = false;
			copy.mDestroyed = false;
			copy.ResetForClone();
			Engine.Register(copy);
			return copy;
		}

		internal virtual void ResetForClone()
		{
		}

		// Awake when the object first is active, OnEnable / OnDisable when the behaviour starts or stops running.
		internal void RefreshLiveState()
		{
			if (mDestroyed || mGameObject == null)
			{
				return;
			}
			bool active = mGameObject.activeInHierarchy;
			if (active && !mAwoken)
			{
				mAwoken = true;
				Engine.Send(this, "Awake");
				if (mDestroyed)
				{
					return;
				}
				active = mGameObject.activeInHierarchy;
			}
			bool live = active && mEnabled;
			if (live && !mLive)
			{
				mLive = true;
				Engine.Send(this, "OnEnable");
			}
			else if (!live && mLive)
			{
				mLive = false;
				Engine.Send(this, "OnDisable");
				if (!active)
				{
					OnDeactivated();
				}
			}
		}

		internal virtual void OnDeactivated()
		{
		}

		internal override void DestroyNow()
		{
			if (mDestroyed)
			{
				return;
			}
			if (mLive)
			{
				mLive = false;
				Engine.Send(this, "OnDisable");
			}
			OnDeactivated();
			if (mAwoken)
			{
				Engine.Send(this, "OnDestroy");
			}
			base.DestroyNow();
			Engine.Unregister(this);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> mCoroutines = new List<Coroutine>();
		internal List<Engine.PendingInvoke> mInvokes = new List<Engine.PendingInvoke>();

		public bool useGUILayout = true;

		internal override void ResetForClone()
		{
			mCoroutines = new List<Coroutine>();
			mInvokes = new List<Engine.PendingInvoke>();
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new ArgumentNullException("routine");
			}
			// This stub starts the coroutine even when the object is inactive. For a behaviour on
			// an inactive GameObject, Unity logs an error and starts nothing.
			Coroutine c = new Coroutine(this, routine);
			mCoroutines.Add(c);
			c.Advance();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName);
			IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
			Coroutine c = StartCoroutine(routine);
			c.mMethodName = methodName;
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in mCoroutines.ToArray())
			{
				if (c.mRoot == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in mCoroutines.ToArray())
			{
				if (c.mMethodName == methodName)
				{
					c.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in mCoroutines.ToArray())
			{
				c.Stop();
			}
		}

		public void Invoke(string methodName, float time)
		{
			mInvokes.Add(new Engine.PendingInvoke(methodName, Time.time + time, -1f));
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			mInvokes.Add(new Engine.PendingInvoke(methodName, Time.time + time, repeatRate));
		}

		public void CancelInvoke()
		{
			mInvokes.Clear();
		}

		public void CancelInvoke(string methodName)
		{
			mInvokes.RemoveAll(i => i.MethodName == methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return mInvokes.Exists(i => i.MethodName == methodName);
		}

		public bool IsInvoking()
		{
			return mInvokes.Count > 0;
		}

		// An inactive object stops its coroutines and invokes, as in the engine.
		internal override void OnDeactivated()
		{
			StopAllCoroutines();
			mInvokes.Clear();
		}
	}
}
