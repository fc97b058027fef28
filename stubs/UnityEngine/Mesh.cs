// Stand-in for UnityEngine.Mesh (the Unity engine is not here): a mesh asset that keeps its vertex
// data, indices and sub-meshes in memory; bounds follow the vertices; nothing is uploaded to a GPU.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector4[] m_tangents = new Vector4[0];
        private Vector2[] m_uv = new Vector2[0];
        private Color[] m_colors = new Color[0];
        private List<int[]> m_indices = new List<int[]> { new int[0] };
        private List<MeshTopology> m_topologies = new List<MeshTopology> { MeshTopology.Triangles };
        private int m_bufferVertexCount;
        private readonly Dictionary<int, Array> m_vertexStreams = new Dictionary<int, Array>();
        private Array m_indexBuffer;

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int blendShapeCount { get; private set; }
        public int vertexCount => m_vertices.Length > 0 ? m_vertices.Length : m_bufferVertexCount;

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector4[] tangents { get => (Vector4[])m_tangents.Clone(); set => m_tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        /// <summary>The colours set here, or else those of a vertex stream given as colours.</summary>
        public Color[] colors
        {
            get
            {
                if (m_colors.Length == 0)
                    foreach (Array stream in m_vertexStreams.Values)
                    {
                        if (stream is Color[] streamColors) return (Color[])streamColors.Clone();
                        if (stream is Color32[] streamColors32) return streamColors32.Select(c => (Color)c).ToArray();
                    }
                return (Color[])m_colors.Clone();
            }
            set => m_colors = value == null ? new Color[0] : (Color[])value.Clone();
        }

        /// <summary>All triangle indices of the sub-meshes, in order.</summary>
        public int[] triangles
        {
            get => m_indices.Where((_, i) => m_topologies[i] == MeshTopology.Triangles).SelectMany(x => x).ToArray();
            set { subMeshCount = 1; SetIndices(value, MeshTopology.Triangles, 0); }
        }

        public int subMeshCount
        {
            get => m_indices.Count;
            set
            {
                while (m_indices.Count < value) { m_indices.Add(new int[0]); m_topologies.Add(MeshTopology.Triangles); }
                if (value >= 1 && m_indices.Count > value) { m_indices.RemoveRange(value, m_indices.Count - value); m_topologies.RemoveRange(value, m_topologies.Count - value); }
            }
        }

        public void Clear(bool keepVertexLayout = true)
        {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_tangents = new Vector4[0]; m_uv = new Vector2[0]; m_colors = new Color[0];
            m_indices = new List<int[]> { new int[0] };
            m_topologies = new List<MeshTopology> { MeshTopology.Triangles };
            m_vertexStreams.Clear();
            m_indexBuffer = null;
            m_bufferVertexCount = 0;
            bounds = default;
        }

        public void ClearBlendShapes() => blendShapeCount = 0;

        /// <summary>A copy with the mesh's data and bounds, as Instantiate makes it (the arrays are replaced, never written in place).</summary>
        internal Mesh Copy()
        {
            var copy = new Mesh
            {
                m_vertices = m_vertices, m_normals = m_normals, m_tangents = m_tangents, m_uv = m_uv, m_colors = m_colors,
                m_indices = new List<int[]>(m_indices), m_topologies = new List<MeshTopology>(m_topologies),
                m_bufferVertexCount = m_bufferVertexCount, m_indexBuffer = m_indexBuffer,
                indexFormat = indexFormat, bounds = bounds, blendShapeCount = blendShapeCount, name = name + "(Clone)",
            };
            foreach (var stream in m_vertexStreams) copy.m_vertexStreams.Add(stream.Key, stream.Value);
            return copy;
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetVertices(Vector3[] inVertices, int start, int length, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            m_vertices = new Vector3[length];
            Array.Copy(inVertices, start, m_vertices, 0, length);
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }
        public void SetVertices(List<Vector3> inVertices, int start, int length, MeshUpdateFlags flags = MeshUpdateFlags.Default)
            => SetVertices(inVertices.ToArray(), start, length, flags);

        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_vertices); }
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_normals); }

        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;

        /// <summary>
        /// Only channel 0 is kept, and other channels are dropped without error. Unity stores UVs
        /// for each of its eight channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            // A submesh index at or past subMeshCount grows the count here, where Unity throws.
            // The indices are also never checked against the vertex count.
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            m_indices[submesh] = indices == null ? new int[0] : (int[])indices.Clone();
            m_topologies[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true)
            => SetIndices(indices.ToArray(), topology, submesh, calculateBounds);

        public int[] GetIndices(int submesh) => (int[])m_indices[submesh].Clone();

        // The low-level buffer API: the layout's vertex count and the raw streams are kept as given.
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
        {
            m_bufferVertexCount = vertexCount;
            m_vertexStreams.Clear();
        }
        /// <summary>
        /// The copied range replaces the whole stream, and meshBufferStart and flags are ignored.
        /// Unlike Unity, the data never appears through vertices or normals.
        /// </summary>
        public void SetVertexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            var copy = new T[count];
            Array.Copy(data, dataStart, copy, 0, count);
            m_vertexStreams[stream] = copy;
        }
        public void SetIndexBufferParams(int indexCount, IndexFormat format) { indexFormat = format; m_indexBuffer = null; }
        public void SetIndexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            var copy = new T[count];
            Array.Copy(data, dataStart, copy, 0, count);
            m_indexBuffer = copy;
        }
        /// <summary>
        /// Only the topology and bounds are taken from desc, and its index range is ignored. An
        /// index past subMeshCount grows the count here, where Unity throws.
        /// </summary>
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            subMeshCount = Math.Max(subMeshCount, index + 1);
            m_topologies[index] = desc.topology;
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) bounds = desc.bounds;
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            for (int i = 1; i < m_vertices.Length; i++) b.Encapsulate(m_vertices[i]);
            bounds = b;
        }

        /// <summary>Each vertex normal is the normalised sum of the normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[m_vertices.Length];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 n = Vector3.Cross(m_vertices[tris[i + 1]] - m_vertices[tris[i]], m_vertices[tris[i + 2]] - m_vertices[tris[i]]);
                result[tris[i]] += n; result[tris[i + 1]] += n; result[tris[i + 2]] += n;
            }
            for (int i = 0; i < result.Length; i++) result[i] = result[i].normalized;
            m_normals = result;
        }

        /// <summary>
        /// Both bodies are empty here. Unity's Optimize reorders the mesh data and
        /// UploadMeshData(true) makes the mesh unreadable, while this mesh stays readable.
        /// </summary>
        public void Optimize() { }
        public void UploadMeshData(bool markNoLongerReadable) { }

        /// <summary>Appends the meshes, each moved by its matrix, into one sub-mesh.</summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            // Only positions, normals and indices are carried over. The parts' UVs, tangents and
            // colours are lost, unlike Unity's combine.
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            foreach (var part in combine)
            {
                if (part.mesh == null) continue;
                int offset = verts.Count;
                verts.AddRange(part.mesh.m_vertices.Select(v => part.transform.MultiplyPoint3x4(v)));
                if (part.mesh.m_normals.Length == part.mesh.m_vertices.Length)
                    norms.AddRange(part.mesh.m_normals.Select(n => part.transform.MultiplyVector(n).normalized));
                tris.AddRange(part.mesh.GetIndices(Math.Min(part.subMeshIndex, part.mesh.subMeshCount - 1)).Select(i => i + offset));
            }
            Clear();
            if (verts.Count > ushort.MaxValue) indexFormat = IndexFormat.UInt32;
            vertices = verts.ToArray();
            if (norms.Count == verts.Count) normals = norms.ToArray();
            SetIndices(tris.ToArray(), MeshTopology.Triangles, 0);
        }
    }
}
