/*
 * Places a fixed-point collision mesh in the world: SimMesh holds the geometry in local space and
 * SimTransform positions it. Setting SimTransform also caches the inverse matrix, which
 * RayIntersect uses to bring world-space rays into mesh space before mapping any hit back to world
 * space. After Unity deserializes the component, the transform is rebuilt from SerializedData,
 * while the debug gizmo draws the mesh with the GameObject's own Unity transform.
 */
using UnityEngine;


[ExecuteInEditMode]
public class FSimCollider : MonoBehaviour, ISerializationCallbackReceiver {
    public bool IsWalkable = false;
    public string CollideWithProjectileType = "All";

    [HideInInspector]
    public FSimMesh SimMesh;
    [HideInInspector]
    protected FFixTransform mSimTransform;
    /// <summary>
    /// Cached inverse of mSimTransform.Matrix. Only the SimTransform setter refreshes it, so
    /// assigning mSimTransform directly leaves rays tested against a stale transform.
    /// </summary>
    protected FixMatrix4x4 mInverseTransformMatrix;

    [HideInInspector]
    public byte[] SerializedData;

    // -------------------------
    // - properties -
    public FFixTransform SimTransform {
        get {
            return mSimTransform;
        }
        set {
            mSimTransform = value;
            mInverseTransformMatrix = mSimTransform.Matrix.inverse;
        }
    }

    protected bool mShowGizmos = false;
    public bool ShowGizmos {
        get {
            return mShowGizmos;
        }
        set {
            mShowGizmos = value;
        }
    }

    // -------------------------
    // - functions -

    public void OnBeforeSerialize() {
    }

    /// <summary>
    /// Rebuilds the transform from the byte buffer through BinRead. BinRead assigns through the
    /// SimTransform setter, so the inverse matrix is recomputed too. The buffer is then set to
    /// null, so a later call with no new data returns early.
    /// </summary>
    public void OnAfterDeserialize() {
        if ( SerializedData == null ) {
            return;
        }
        using ( FBinReader reader = new FBinReader( SerializedData ) ) {
            BinRead( reader );
        }
        SerializedData = null;
    }

    public void Awake() {
    }

    // -------------------------
    // - bin reader / writer -
    public void BinWrite( FBinWriter writer ) {
        SimTransform.BinWrite( writer );
    }

    public void BinRead( FBinReader reader ) {
        SimTransform = FFixTransform.CreateFromBinReader( reader );
    }

    // -------------------------
    // - debug stuff -
    public void OnDrawGizmosSelected() {
        if ( SimMesh != null && mShowGizmos ) {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.blue;
            SimMesh.DrawMeshGizmo();
        }
    }

    // -------------------------
    // - Functions -

    public bool RayIntersect( FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint ) {
        // Moves the ray into the mesh's local space: the origin as a point, with translation
        // applied, and the direction as a vector, with translation ignored. SimMesh must be
        // non-null here.
        rayOrigin = mInverseTransformMatrix.MultiplyPoint( rayOrigin );
        rayDirectionNormalized = mInverseTransformMatrix.MultiplyVector( rayDirectionNormalized );
        bool rayIntersect = SimMesh.RayIntersect( rayOrigin, rayDirectionNormalized, ref intersectionPoint );
        if ( ! rayIntersect ) {
            return false;
        }

        // SimMesh reports the hit in local space, so it is mapped back to world space with the
        // forward matrix.
        intersectionPoint = mSimTransform.Matrix.MultiplyPoint( intersectionPoint );
        return true;
    }
}
