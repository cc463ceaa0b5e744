/*
 * Wraps a fixed-point AABB-tree triangle mesh in a ScriptableObject so it can be built from a
 * Unity mesh, from raw vertices and indices, or from a heightfield, then queried with rays and
 * stored as a Unity asset. The tree lives in a protected field that Unity does not serialize.
 * OnBeforeSerialize therefore writes it into SerializedMeshData through BinWrite, and
 * OnAfterDeserialize rebuilds it through BinRead. The binary form is a "SimMesh" tag followed by
 * the tree's own data.
 */
using System;
using System.IO;
using UnityEngine;
using System.Linq;



    public class FSimMesh : ScriptableObject, ISerializationCallbackReceiver {
        [HideInInspector]
        public byte[] SerializedMeshData;

        /// <summary>
        /// Null after Clear or after reading empty or untagged data. DrawMeshGizmo and
        /// OnBeforeSerialize check for null, but the ray queries and BinWrite do not.
        /// </summary>
        protected FFixAABBTreeMesh mAABBMesh;

        public FFixAABBTreeMesh AABBMesh {
            get {
                return mAABBMesh;
            }
        }

        /// <summary>
        /// Every overload forwards to the tree. They differ only in how the mesh is placed
        /// (position, rotation and scale; a transform; a matrix; or none) or in whether a hit point
        /// or the ray parameter t is returned.
        /// </summary>
        public bool RayIntersect( FixVector3 pos, FixQuaternion rotation, FixVector3 scale, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint ) {
            return mAABBMesh.RayIntersect( pos, rotation, scale, rayOrigin, rayDirectionNormalized, ref intersectionPoint );
        }

        public bool RayIntersect( FFixTransform transform, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint ) {
            return mAABBMesh.RayIntersect( transform, rayOrigin, rayDirectionNormalized, ref intersectionPoint );
        }

        public bool RayIntersect( FixMatrix4x4 localToWorld, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint ) {
            return mAABBMesh.RayIntersect( localToWorld, rayOrigin, rayDirectionNormalized, ref intersectionPoint );
        }

        public bool RayIntersect( FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint ) {
            return mAABBMesh.RayIntersect( rayOrigin, rayDirectionNormalized, ref intersectionPoint );
        }

        public bool RayIntersect( FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref Fix64 t ) {
            return mAABBMesh.RayIntersect( rayOrigin, rayDirectionNormalized, ref t );
        }

        public static FSimMesh CreateFromMesh( Mesh mesh, Action<float> progressCallback = null ) {
            if ( mesh == null ) {
                return null;
            }

            var simMesh = ScriptableObject.CreateInstance<FSimMesh>();
            // Passes 4 and 100, matching Create's default maxLeafTriangles and maxTreeDepth.
            simMesh.mAABBMesh = mesh.CreateFromMesh( 4, 100, progressCallback );

            return simMesh;
        }

        public static FSimMesh Create( FixVector3[] vertices, int[] indices, int maxLeafTriangles = 4, int maxTreeDepth = 100, bool simpleXZSplit = false, Action<float> progressCallback = null ) {
            // Null input yields null rather than an empty mesh, as it does for a null Unity mesh
            // and for null heightfield vertices.
            if ( vertices == null || indices == null ) {
                return null;
            }

            var simMesh = ScriptableObject.CreateInstance<FSimMesh>();
            simMesh.mAABBMesh = FFixAABBTreeMesh.Create( vertices, indices, maxLeafTriangles, maxTreeDepth, simpleXZSplit, progressCallback );

            return simMesh;
        }

        public static FSimMesh CreateFromHeightfield( FixVector3[] vertices, int vertexCountX, int vertexCountZ, Fix64 tileSizeX, Fix64 tileSizeZ, int maxLeafTriangles = 4, int maxTreeDepth = 100, Action<float> progressCallback = null ) {
            if ( vertices == null ) {
                return null;
            }

            var simMesh = ScriptableObject.CreateInstance<FSimMesh>();
            simMesh.mAABBMesh = FFixAABBTreeMesh.CreateFromHeightfield( vertices, vertexCountX, vertexCountZ, tileSizeX, tileSizeZ, maxLeafTriangles, maxTreeDepth, progressCallback );

            return simMesh;
        }

        #region Debug

        public void DrawMeshGizmo() {
            if ( mAABBMesh == null ) {
                return;
            }

            mAABBMesh.DrawGizmos();
        }
        #endregion

        #region BinReaderWriter

        public void OnBeforeSerialize() {
            if ( mAABBMesh == null ) {
                SerializedMeshData = null;
                return;
            }

            using ( FBinWriter writer = new FBinWriter() ) {
                BinWrite( writer );
                // The cast relies on a writer created with no arguments writing to a MemoryStream;
                // ToArray copies its whole contents.
                SerializedMeshData = ( (MemoryStream)writer.Stream ).ToArray();
            }
        }

        public void OnAfterDeserialize() {
            // An empty or missing buffer leaves the asset with no tree instead of reading from
            // nothing.
            if ( SerializedMeshData == null || SerializedMeshData.Length == 0 ) {
                Clear();
                return;
            }

            using ( FBinReader reader = new FBinReader( SerializedMeshData ) ) {
                BinRead( reader );
            }
            // The buffer is released after loading; OnBeforeSerialize regenerates it from the tree
            // on the next save.
            SerializedMeshData = null;
        }

        public static FSimMesh CreateFromBinReader( FBinReader reader ) {
            var mesh = ScriptableObject.CreateInstance<FSimMesh>();
            // A failed tag check discards the new instance and returns null.
            bool success = mesh.BinRead( reader );
            if ( ! success ) {
                return null;
            }
            return mesh;
        }

        public void Clear() {
            mAABBMesh = null;
        }

        public void BinWrite( FBinWriter writer ) {
            writer.WriteTag( "SimMesh", cBinVersion );

            mAABBMesh.BinWrite( writer );
        }

        public bool BinRead( FBinReader reader ) {
            // Cleared first, so a failed tag check leaves no earlier tree in place.
            Clear();

            int version;
            if ( ! reader.ReadTag( "SimMesh", out version, cBinVersion ) ) {
                return false;
            }

            mAABBMesh = FFixAABBTreeMesh.CreateFromBinReader( reader );

            return true;
        }

        /// <summary>
        /// Written with the tag by BinWrite and handed to ReadTag by BinRead.
        /// </summary>
        public const int cBinVersion = 0;

        #endregion
    }
