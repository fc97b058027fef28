/*
 * Describes mesh data that can be turned into a Unity Mesh, along with MeshInfo, the serializable
 * per-submesh record returned in ToSubMeshesDeIndexed under string keys; each record holds
 * indices, centered vertices, normals, UVs, a material, a position and a name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Script._3DModelDisplay.Primitives.MainPrimitives
{
    public interface IFullMeshInfo
    {
        Matrix4x4 MtxFromCenteredToWorldInUnitySystem();
        bool IsValid { get; }
        bool HasNormals { get; }
        bool HasTextures { get; }
        int NumVertices { get; }
        Dictionary<string, MeshInfo> ToSubMeshesDeIndexed { get; }
        Mesh ToMesh(RvMeshItem item, VSDisplayContext context, GameObject go, Matrix4x4 matrix);
    }

    /// <summary>
    /// [Serializable] lets Unity serialize the struct's public fields; Material is stored as an
    /// asset reference, not as a copy.
    /// </summary>
    [Serializable]
    public struct MeshInfo
    {
        public bool isValid;
        public Vector3 positionUnity;
        public List<int> indices;
        public List<Vector3> verticesUnityCentered;
        public List<Vector3> normalsUnity;
        public Material material;
        public List<Vector2> uvs;
        public string name;
    }
}
