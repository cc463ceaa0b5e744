/*
 * Finds the first MeshCollider on this object or its children when the object wakes, then on every
 * Update sets that collider's sharedMesh to null and back to the same mesh, so Unity reloads the
 * collider from the mesh each frame. When no collider is found, Update does nothing.
 */
using UnityEngine;

//=====================================================================================================================
// FSelectionHack
//
// Make reimported assets become visible in the editor
//=====================================================================================================================
public class FSelectionHack : MonoBehaviour
  {
    //-------------------------------------------------------------------------------------------------------------------
    protected MeshCollider mMeshCollider;


    //-------------------------------------------------------------------------------------------------------------------
    public void Awake()
      {
        var colliders = gameObject.GetComponentsInChildren<MeshCollider>();
        if (colliders.Length >= 1)
          {
            // Only the first collider found is refreshed; others under the object are left alone.
            mMeshCollider = gameObject.GetComponentsInChildren<MeshCollider>()[0];
          }
      }

    //-------------------------------------------------------------------------------------------------------------------
    public void OnDrawGizmosSelected()
      {
      }

    //-------------------------------------------------------------------------------------------------------------------
    public void Update()
      {
        if (mMeshCollider != null)
          {
            Mesh mesh = mMeshCollider.sharedMesh;
            // Clearing before reassigning makes the collider take the mesh again instead of
            // ignoring an unchanged value.
            mMeshCollider.sharedMesh = null;
            mMeshCollider.sharedMesh = mesh;
          }
      }
  }
