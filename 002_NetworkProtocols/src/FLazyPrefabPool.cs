/*
 * Hands out instances of named prefabs, either pooled or created fresh for each request. Entries
 * with a positive Count attribute are pooled: their instances are made ahead of time and kept
 * inactive under a persistent holder object. The XML maps names to prefab paths, and pooled stacks
 * are shared per path through mPrefabInstances, so two names for one prefab draw from one stack.
 * Pooled instances are recorded in mUsedInstances so ReleaseObject can return them, and each gets
 * an FLazyPrefabPoolHelper whose destruction removes that record. Loading by file name creates the
 * holder, which ReturnInstance needs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FLazyPrefabPool
{
	public Dictionary<string, Stack<GameObject>> mPrefabInstances = new Dictionary<string, Stack<GameObject>>();
	
	public FLazyPrefabPool()
	{
	}

	public GameObject HolderObject { get { return mHolderObject; } }

	public static FLazyPrefabPool CreateFromXmlFile(string filename)
	{
		FLazyPrefabPool newPool = new FLazyPrefabPool();
		newPool.LoadXml(filename);

		return newPool;
	}

	public bool LoadXml(string filename)
	{
		mFilename = filename;

		mHolderObject = new GameObject("PrefabPoolHolder");
		GameObject.DontDestroyOnLoad(mHolderObject);

		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null)
		{
			return false;
		}

		return LoadXml(root);
	}

	public bool LoadXml(XmlElement root)
	{
		// Replaces all entries, while instances already created stay in mPrefabInstances.
		mEntries = new Dictionary<string, FPoolEntry>();
		bool hasSomeValues = true;

		foreach(XmlNode childNode in root.ChildNodes)
		{
			if(childNode.NodeType != XmlNodeType.Element)
				continue;
			XmlElement element = childNode as XmlElement;

			string name = element.GetAttribute("Name");
			if(string.IsNullOrEmpty(name))
			{
				continue;
			}

			FPoolEntry entry = new FPoolEntry();
			string prefab = element.GetAttribute("Prefab");

			//might not be active for your game type
			entry.PrefabPath = prefab;
			// An entry with no prefab path is dropped, so GetPrefab and GetObject return null for
			// its name.
			if(string.IsNullOrEmpty(prefab))
			{
				continue;
			}
			
			entry.DesiredCount = element.GetAttrib("Count", -1);
			// The pool is filled right away if the asset is available; TryInitializingPools
			// retries entries whose prefab could not be loaded yet.
			entry.InitializePool(this, mPrefabInstances);
			entry.FTUERequired = element.GetAttrib("FTUE", false);
			mEntries.Add(name, entry);
		}

		return hasSomeValues;
	}

	public GameObject GetPrefab(string prefabName)
	{
		FPoolEntry entry = mEntries.Get(prefabName);
		if(entry == null)
		{
			return null;
		}
		return entry.Prefab;
	}

	public GameObject GetObject(string prefabName)
	{
		FPoolEntry entry = mEntries.Get(prefabName);
		if(entry == null)
		{
			return null;
		}
		return entry.GetInstance(this);
	}

	public void ReleaseObject(GameObject o)
	{
		FPoolEntry entry = mUsedInstances.Get(o);
		if( entry != null )
		{
			// With LazyPoolFix off, every registered object goes back to its entry's stack; with
			// it on, only entries that pool keep it, and the rest are destroyed.
			if (entry.ActuallyPool || !FConfigCore.LazyPoolFix)
			{
				entry.ReturnInstance(this, o);
			}
			else
			{
				GameObject.Destroy(o);
			}
		}
		else
		{
			//kind of a hack
			//prefabs that were not pooled get
			//deleted now.
			GameObject.Destroy(o);
		}
	}

	/// <summary>
	/// Called from the helper's OnDestroy, so a destroyed instance no longer maps to an entry.
	/// </summary>
	public void ObjectDestroyed(GameObject o)
	{
		mUsedInstances.Remove(o);
	}

	protected void AddUsedInstance(FPoolEntry entry, GameObject o)
	{
		mUsedInstances[o]= entry;
	}

	public string [] GetFTUEPrefabs()
	{
		List<string> res = new List<string>();
		foreach(var entry in mEntries)
		{
			if(entry.Value.FTUERequired)
			{
				res.Add(entry.Value.PrefabPath);
			}
		}
		return res.ToArray();
	}

	public void TryInitializingPools()
	{
		foreach(var item in mEntries)
		{
			item.Value.InitializePool(this, mPrefabInstances);
		}
	}

	protected Dictionary<string, FPoolEntry> mEntries;
	protected string mFilename;
	protected GameObject mHolderObject;

	protected Dictionary<GameObject, FPoolEntry> mUsedInstances  = new Dictionary<GameObject, FPoolEntry>();

	/// <summary>
	/// State kept for each name: the loaded prefab, whether it pools, and the stack of inactive
	/// instances, which InitializePool replaces with the stack shared by path.
	/// </summary>
	protected class FPoolEntry
	{
		public GameObject Prefab;
		public bool ActuallyPool;
		public string PrefabPath;
		public int DesiredCount;
		public bool FTUERequired;
		public Stack<GameObject> Instances = new Stack<GameObject>();

		public FPoolEntry()
		{
		}

		public GameObject CreateInstance(FLazyPrefabPool pool)
		{
			if( Prefab == null )
			{
				Prefab = FAssetBundleManager.Get<GameObject>(PrefabPath);
				if( Prefab == null )
				{
					return null;
				}
			}
			GameObject go = GameObject.Instantiate(Prefab);
			// With LazyPoolFix on, new instances are not marked DontDestroyOnLoad, so a scene load
			// can destroy those not parented under the holder.
			if (!FConfigCore.LazyPoolFix)
			{
				GameObject.DontDestroyOnLoad(go);
			}
			if(ActuallyPool)
			{
				go.GetOrCreateComponent<FLazyPrefabPoolHelper>();
				pool.AddUsedInstance(this, go);
			}
			return go;
		}

		public GameObject GetInstance(FLazyPrefabPool pool)
		{
			if(ActuallyPool && Instances.Count > 0 )
			{
				GameObject go = Instances.Pop();
				// A popped reference can be null when the instance was destroyed while stored;
				// with LazyPoolFix on a replacement is created, otherwise null is returned.
				if( go != null )
				{
					go.SetActive(true);
					go.transform.parent = null;
				}
				else if (FConfigCore.LazyPoolFix)
				{
					return CreateInstance(pool);
				}
				return go;
			}
			return CreateInstance(pool);
		}

		public void ReturnInstance(FLazyPrefabPool pool, GameObject go)
		{
			if( go == null || pool.HolderObject == null )
			{
				return;
			}

			go.SetActive(false);
			go.transform.parent = pool.HolderObject.transform;
			Instances.Push(go);
		}

		public void InitializePool(FLazyPrefabPool pool, Dictionary<string, Stack<GameObject>> prefabInstances)
		{
			if( Prefab == null  )
			{
				Prefab = FAssetBundleManager.Get<GameObject>(PrefabPath);
				if( Prefab == null )
				{
					return;
				}
			}

			// A non-empty stack means the pool is already filled, so repeat calls do nothing.
			if(Instances.Count > 0)
			{
				return;
			}

			if( DesiredCount > 0 )
			{
				ActuallyPool = true;
				Stack<GameObject> instances = prefabInstances.Get(PrefabPath);
				if( instances == null )
				{
					instances = new Stack<GameObject>();
					prefabInstances[PrefabPath] = instances;
				}

				Instances = instances;

				// Counting up from the shared stack's size tops it up: with DesiredCount 5 and 2
				// instances already made under another name, three more are made, suffixed (2) to
				// (4).
				for(int i = instances.Count; i < DesiredCount; i++)
				{
					GameObject go = CreateInstance(pool);
					if( go != null )
					{
						go.name = go.name + "(" + i + ")";
						ReturnInstance(pool, go);
					}
				}
			}
		}
	}
}
