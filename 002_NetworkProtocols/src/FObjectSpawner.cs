using UnityEngine;



/// <summary>
/// A component to allow visual feedback objects to be spawned on objects in the array at the specified location.
/// 
/// Instantiate these objects via FObjectManager
/// </summary>
public class FObjectSpawner : MonoBehaviour {

	#region Fields and Properties

	public GameObject[] SpawnLocations;
	
	public string[] ObjectsToSpawn;

	public float ForceAlongNormal;

	public bool SpawnOnTouch=true;

	public string ImpactEffectName = string.Empty;

	public int MinObjectsToSpawn = 1;
	public int MaxObjectsToSpawn = 2;


	#endregion

	void Start() {
	}

	public void DoSpawn(Vector3 position, Vector3 normal) {
		// If the minimum is greater than the maximum, nothing is spawned.
		if (ObjectsToSpawn == null || ObjectsToSpawn.Length <= 0 || MinObjectsToSpawn > MaxObjectsToSpawn) {
			return;
		}

		Vector3 spawnPosition;
		int spawnLocationIndex;

		int numObjects = FRandom.Generic.RangeInt(MinObjectsToSpawn, MaxObjectsToSpawn);

		// Do we have any spawn locations? If we don't use the parameters
		for (int i = 0; i < numObjects; ++i) {
			if (SpawnLocations == null || SpawnLocations.Length <= 0) {
				// Without spawn locations, objects spawn 0.1 units along the normal from the hit
				// point, so they start just off the surface.
				spawnPosition = (position + 0.1f * normal);
			} else {
				// A null entry in SpawnLocations skips this object without a retry, so fewer than
				// numObjects objects may spawn.
				spawnLocationIndex = FRandom.Generic.RangeIntExclusive(0, SpawnLocations.Length);

				if (SpawnLocations[spawnLocationIndex] == null) 
					continue;
			
				spawnPosition = SpawnLocations[spawnLocationIndex].transform.position;
			}
		
			if (FCoreUtil.Valid(ImpactEffectName)) {
				FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(ImpactEffectName);
				if (impactEffect != null) {
					impactEffect.SpawnAtPosition(spawnPosition, false);
				}
			}

			int objectIndex = FRandom.Generic.RangeIntExclusive(0, ObjectsToSpawn.Length);

			// Uses the pool without growing it, so an exhausted pool only spawns the impact effect
			// at that spot.
			GameObject instance = FApp.PrefabPool.GetObject(ObjectsToSpawn[objectIndex]); 

			if (instance != null) {
				instance.transform.position = spawnPosition; 
			
				// create a random rotation to fling the objects
				FixVector3 randomRotation = FRandom.Generic.RandomDirectionFixVector3();
				float rotationAmount = 360;
				// Each direction component is scaled to degrees, giving a random tumble.
				instance.transform.eulerAngles = new Vector3((float) randomRotation.x * rotationAmount, (float) randomRotation.y * rotationAmount, (float)  randomRotation.z * rotationAmount); 
			
				// parent it to the visual world
				instance.transform.parent = FApp.VisWorld.gameObject.transform;

				// Add a force along the ray to push them away from the object                
				if (ForceAlongNormal > 0) {
					Rigidbody[] bodies = instance.GetComponentsInChildren<Rigidbody>();
				
					if (bodies != null) {
						for (int j = 0; j < bodies.Length; ++j) {
							// The impulse is applied to every rigidbody in the hierarchy, not only
							// the root.
							bodies[j].AddForce(ForceAlongNormal * normal, ForceMode.Impulse);
						}
					}
				}

				FDebrisTracker.AddItem(instance);
			} 
		}
	}

	void Update() {
	}

}
