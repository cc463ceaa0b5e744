/* FObjectManager.cs
 * 
 * Simple object pooling and level object management.
 * 
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine; 


//----------------------------------------------------------------------------------
// FObjectManager
//
public class FObjectManager : MonoBehaviour {

	#region Fields and Properties

	/// <summary>
	/// Each pool's index in this list is the value stored in both dictionaries below, so entries
	/// are only ever appended, never removed or reordered.
	/// </summary>
	protected List<FObjectList> ObjectLists = new List<FObjectList>(); 
	/// <summary>
	/// Maps a pool name (the prefab file name without any path) to its index in ObjectLists.
	/// </summary>
	protected Dictionary<string, int> PrefabIndexNames = new Dictionary<string, int>();
	/// <summary>
	/// Maps every instance a pool has ever created to its pool index; ReleaseObject only accepts
	/// objects found here.
	/// </summary>
	protected Dictionary<GameObject, int> PrefabIndices = new Dictionary<GameObject, int>();


	#endregion

	/// <summary>
	/// Registers this instance as the single manager before loading, because AddPrefab and
	/// ReleaseObject go through FApp.ObjectManager rather than this.
	/// </summary>
	private void Awake() {
		FApp.ObjectManager = this;
		DontDestroyOnLoad( gameObject );
		
		// Initialize the game prefabs
		XmlElement root = FUtil.LoadXmlAsset( "ObjectPool" );
		if (root == null) return;
		LoadXml( root );
	}

	/// <summary>
	/// Elements with no name, an unparsable count or a prefab that fails to load are skipped and do
	/// not stop the rest; the result is always true.
	/// </summary>
	public bool LoadXml( XmlElement root ) {
		bool result = true;

		foreach( XmlNode node in root.ChildNodes ) {
			if (node.NodeType != XmlNodeType.Element) continue;

			XmlElement element = node as XmlElement;
			
			string target = element.GetAttribute( "name" );
			if (target == null || target.Length == 0) continue;
			
			int count = 0;
			if (!FParse.TryParseInt( element.GetAttribute( "count" ), out count, 0)) continue;

			
			GameObject template = FAssetBundleManager.Get<GameObject>("Prefabs/" + target);
			if (template == null) continue;
			
			// The prefab name must be the filename without any path information.
			int pos = target.LastIndexOf( '/' );
			// A slash at position 0 is left in place, so "/Rock" keeps its leading slash as its
			// pool name.
			if (pos > 0) {
				target = target.Substring( pos+1 );
			}

			bool keepActive = element.GetAttrib( "KeepActive", false );
			bool reparent = element.GetAttrib( "Reparent", true );
			AddPrefab( target, template, count, keepActive, reparent );

			int autoMagnetCount = element.GetAttrib( "AutoMagnetCount", 0 );
			// CreateAutoMagnetVariation always returns null here, so this branch never adds a
			// pool.
			if (autoMagnetCount > 0) {
				GameObject variation = CreateAutoMagnetVariation( template );
				if (variation != null) {
					AddPrefab( variation.name, variation, autoMagnetCount, keepActive, reparent );
				}
			}
		}
		
		return result;
	}


	public static GameObject CreateAutoMagnetVariation( GameObject originalPrefab ) {
		return null;
	}


	// Add a prefab manager object to an existing pool.  It will be deactivated.
	public static int AddPrefab( string name, GameObject templateObject, int count, bool keepActive, bool reparent ) {
		int i = -1;
		if (!FApp.ObjectManager.PrefabIndexNames.TryGetValue( name, out i )) {
			// Time to create a new prefab pool
			i = FApp.ObjectManager.ObjectLists.Count;
			FApp.ObjectManager.PrefabIndexNames.Add( name, i );

			// Sanity check. Make sure kinematic rigidbodies are really kinematic
			Rigidbody rigidbody = templateObject.transform.GetComponent<Rigidbody>();
			bool kinematic = false;
			if (rigidbody != null && rigidbody.isKinematic) {
				kinematic = true;
			}

			FApp.ObjectManager.ObjectLists.Add( new FObjectList( templateObject, keepActive, kinematic, reparent ) );
		}
		
		for (int j = 0; j < count; ++j) {
			GameObject o = Instantiate( templateObject ) as GameObject;
			// Registers the instance before ReleaseObject, which returns false and files nothing
			// for unknown objects.
			FApp.ObjectManager.PrefabIndices.Add( o, i );
			o.transform.parent = FApp.ObjectManager.transform;
			FObjectManager.ReleaseObject( o );
		}
		
		return i;
	}

	// Gets a (deactivated) object from a pool
	public static GameObject GetObject( string name, bool growPoolIfNeeded = false, Vector3? position = null ) {
		int prefab = -1;
		if (FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndexNames.TryGetValue( name, out prefab )) {
			return null;
		}

		FObjectList list = FApp.ObjectManager.ObjectLists[prefab];

		// Takes from the end of the list so removal needs no shifting.
		int index = list.Objects.Count - 1;
		
		if (index < 0) {
			if (!growPoolIfNeeded)
				return null;
			
			// Growing adds one instance and releases it into the empty list, so it ends up at
			// index 0.
			FObjectManager.AddPrefab( name, FApp.ObjectManager.ObjectLists[prefab].Prefab, 1, list.KeepActive, list.Reparent );
			index = 0;
		}

		GameObject instance = FApp.ObjectManager.ObjectLists[prefab].Objects[index];
		FApp.ObjectManager.ObjectLists[prefab].Objects.RemoveAt( index );
		
		// KeepActive pools leave their objects active and park them far away with kinematic bodies
		// instead of deactivating them.
		if (!list.KeepActive) {
			if (list.Reparent)
				instance.transform.parent = null;
			
			// Position must be set before activation to avoid triggering buttons
			if (position != null)
				instance.transform.position = (Vector3) position;
			
			instance.SetActive( true );
		} else {
			if (list.Reparent)
				instance.transform.parent = null;

			// Position must be set before kinematic to allow certain constraints to work
			if (position != null)
				instance.transform.position = (Vector3)position;
			
			Rigidbody body = instance.transform.GetComponent<Rigidbody>();
			
			if (body != null) {
				body.isKinematic = list.IsKinematic;
			}
		}
		
		// Send the message to all objects in the parent and child hierarchy
		RecursiveNotifyGet( instance );
		return instance;
	}

	// Deactivates the object and adds it to the correct object bin for future reuse
	public static bool ReleaseObject( GameObject o ) {
		int i = -1;
		if (FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndices.TryGetValue( o, out i )) {
			return false;
		}

		// Send the message to all objects in the parent and child hierarchy
		RecursiveNotifyRelease( o );
		FObjectList list = FApp.ObjectManager.ObjectLists[i];

		if (!list.KeepActive) {
			o.SetActive( false );
			if (list.Reparent)
				o.transform.parent = FApp.ObjectManager.transform;
		} else {
			// Each pooled object gets its own parking spot. For example, pool 3 with 5 objects
			// already pooled puts this one at (-994, -990, 0).
			o.transform.position = new Vector3(-1000 + 2 * i, -1000 + 2 * list.Objects.Count, 0);
			
			Rigidbody body = o.transform.GetComponent<Rigidbody>();

			if (body != null && !body.isKinematic) {
				body.velocity = Vector3.zero;
				body.angularVelocity = Vector3.zero;
				body.isKinematic = true;
				body.Sleep();
			}
			
			if (list.Reparent)
				o.transform.parent = FApp.ObjectManager.transform;
		}

		// Restores the prefab's materials so a reused object does not carry over changes from its
		// last use.
		o.ResetMaterialsRecursive(list.Prefab);
		list.Objects.Add( o );
		
		return true;
	}

	// Send an object get message to all objects in the parent and child hierarchy
	public static void RecursiveNotifyGet( GameObject o ) {
		FObjectManagerEventHandler handler = o.GetComponent<FObjectManagerEventHandler>();

		if (handler != null)
			handler.OnGetObject();
		
		foreach (Transform t in o.transform) {
			FObjectManager.RecursiveNotifyGet( t.gameObject );
		}
	}
	
	// Send an object released message to all objects in the parent and child hierarchy
	public static void RecursiveNotifyRelease( GameObject o ) {
		FObjectManagerEventHandler handler = o.GetComponent<FObjectManagerEventHandler>();
		
		if (handler != null)
			handler.OnReleaseObject();
		
		foreach (Transform t in o.transform) {
			FObjectManager.RecursiveNotifyRelease( t.gameObject );
		}
	}

	/// <summary>
	/// Returns the existing handler or adds one, so callers can subscribe without adding duplicate
	/// components.
	/// </summary>
	public static FObjectManagerEventHandler GetEventHandler ( GameObject target ) {
		var eventHandler = target.GetComponent<FObjectManagerEventHandler>();

		if (eventHandler != null) {
			return eventHandler;
		}

		eventHandler = target.AddComponent<FObjectManagerEventHandler>();
		return eventHandler;
	}

	// Spawn an object into the level at the target position
	public static GameObject Spawn(string name, Vector3 position, bool playParticles = true, string soundSet = null)
	{
		// Does not grow the pool, so this returns null once the named pool is empty.
		var instance = GetObject(name, false, position);
		
		if (instance == null) {
			return null;
		}
		
		instance.transform.position = position;
		if (playParticles) {
			instance.PlayParticleSystemsAndTrailsRecursive();
		}
		// The sound call is made even when soundSet is null.
		FApp.SoundManager.PlaySoundSetAtPoint(soundSet, position, 1.0f, 1.0f, false, true);
		
		return instance;
	}
}
