/*
 * Loads a binary mesh record into Unity-space vertex, normal and UV pools plus per-submesh index
 * lists, then turns it into a Unity Mesh on a GameObject. Read parses the stream and
 * fan-triangulates each face into the submesh chosen by its material string. It then recentres the
 * vertices on their bounding-box centre and folds that centre into a TRS split across
 * MtxTranslate, MtxRotation and MtxScale. ToMesh builds either an indexed mesh, when UV and normal
 * indices match the vertex indices, or an exploded one with a vertex per corner, and attaches it
 * or a box proxy to the object. ToSubMeshesDeIndexed gives the older expanded per-submesh form,
 * and both consumers rely on Read having put a "default" entry in Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Script.AnalyzingTools;
using VS.Util;
using Script.Interaction.UI;
using Script.Util;
using ViSuSerializing;
using UnityEngine;
using UnityEngine.Rendering;

#nullable enable

namespace Script._3DModelDisplay.Primitives.MainPrimitives
{
    /// <summary>
    /// Holds one parsed mesh: shared vertex, normal and UV pools, and per-submesh index lists in
    /// Data that point into them. Instances come only from Read, since the constructor is private.
    /// </summary>
    [Serializable]
    public class PrimInfoOptimized : IFullMeshInfo
    {
        /// <summary>
        /// Read sets this to the number of pool vertices.
        /// </summary>
        public int NbPoints { get; set; }
        [field: SerializeField] public bool IsValid { get; private set; }
        [field: SerializeField] public bool HasNormals { get; private set; }
        [field: SerializeField] public bool HasTextures { get; private set; }
        /// <summary>
        /// Translation, rotation and scale decomposed from the item matrix combined with the
        /// recentring offset; MtxFromCenteredToWorldInUnitySystem recomposes them, so centred
        /// vertices land back in place.
        /// </summary>
        [SerializeField] public Vector3 MtxTranslate;
        [SerializeField] public Vector3 MtxScale;
        [SerializeField] public Quaternion MtxRotation;
        public Matrix4x4 MtxFromCenteredToWorldInUnitySystem() => Matrix4x4.TRS(MtxTranslate, MtxRotation, MtxScale);

        /// <summary>
        /// Read subtracts Position from every vertex, so the pool is centred on the bounding-box
        /// centre.
        /// </summary>
        [field: SerializeField] [NotNull] public Vector3[] VerticesInUnitySystem { get; set; }
        [field: SerializeField] public Vector3 Position { get; set; }
        [field: SerializeField] [CanBeNull] public Vector3[] NormalsInUnitySystem { get; set; }
        [field: SerializeField] [CanBeNull] public Vector2[] Uvs { get; set; }
        /// <summary>
        /// Box of the uncentred vertices: its centre equals Position and its size is max minus min.
        /// ToMesh only uses its size and extents, placed around the origin.
        /// </summary>
        [field: SerializeField] public Bounds InnerBounds { get; set; }
        /// <summary>
        /// Maps a submesh name to its index lists; Read always adds "default" first, with a null
        /// material, for faces without a usable material string.
        /// </summary>
        [SerializeField] public Dictionary<string, SubMeshInfo> Data;
        [field: SerializeField] public int NumTriangles { get; set; }

        private PrimInfoOptimized(Dictionary<string, SubMeshInfo> info, Vector3[] vertices)
        {
            Data = info;
            VerticesInUnitySystem = vertices;
        }

        #region legacy loader helpers

        /// <summary>
        /// Counts triangle corners, not pool vertices, since each submesh stores three vertex
        /// indices per triangle; zero when Data is null.
        /// </summary>
        public int NumVertices => Data?.Values.Sum(meshInfo => meshInfo.VertexIndices.Count) ?? 0;
        /// <summary>
        /// Expands every submesh into its own flat lists, one entry per corner, with indices
        /// 0..n-1, so no pool sharing remains. Normals and UVs become null when the expanded list
        /// has fewer than two entries; a submesh with no normal indices therefore yields null
        /// normals.
        /// </summary>
        public Dictionary<string, MeshInfo> ToSubMeshesDeIndexed
        {
            get
            {
                Dictionary<string, MeshInfo> meshes = new Dictionary<string, MeshInfo>();
                foreach ((string key, SubMeshInfo meshInfo) in Data!)
                {
                    List<Vector2> uvs = meshInfo.UVIndices.Select(idx => Uvs.GuardedIndex(idx, Vector3.zero)).ToList();
                    List<Vector3> normals = meshInfo.NormalIndices.Select(idx => NormalsInUnitySystem.GuardedIndex(idx)).ToList();
                    MeshInfo meshinf = new MeshInfo
                    {
                        name = key,
                        verticesUnityCentered = meshInfo.VertexIndices.Select(idx => VerticesInUnitySystem[idx]).ToList(),
                        material = meshInfo.Material,
                        isValid = true,
                        positionUnity = Position,
                        normalsUnity = normals.Count > 1 ? normals : null,
                        uvs = uvs.Count > 1 ? uvs : null,
                        indices = Enumerable.Range(0, meshInfo.VertexIndices.Count).ToList()
                    };
                    meshes.Add(key, meshinf);
                }
                return meshes;
            }
        }

        #endregion


        #region new loader helpers


        /// <summary>
        /// Builds the Unity mesh for the single "default" submesh and attaches it, or a box proxy,
        /// to go. It always returns the real mesh, or an empty one when Data has several submeshes.
        /// </summary>
        public Mesh ToMesh(RvMeshItem item, VSDisplayContext context, GameObject go, Matrix4x4 matrix)
        {
            Model3DInfo info = go.GetComponent<Model3DInfo>();
            Mesh uMesh = new Mesh();
            const MeshUpdateFlags updateFlags = MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds;
            MeshFilter mf = info.MeshFilter;
            // This runs before the submesh check, so the transform is set even on the early
            // return.
            MatrixUtil.FromMatrix(go.transform, matrix);
            // Read adds "default" before any named submesh, so a count of one means only "default"
            // exists and the lookup below succeeds.
            if (Data.Count > 1)
            {
                Debug.LogWarning("the optimized loader doesn't deal wi th multiple submeshes yet");
                return uMesh;
            }
            SubMeshInfo data = Data["default"];
            
            int allAreSame = 1;
            bool isPerSubMeshUVSheetEqualTriangles = true;
            List<int> vertices = data.VertexIndices;
            List<int>? normals = data.NormalIndices;
            List<int>? uvs = data.UVIndices;
            // One only when both the UV and normal index lists equal the vertex index list element
            // by element, e.g. all three are [0,1,2,2,1,3]; the pools can then be used as an
            // indexed mesh without expansion.
            allAreSame = allAreSame & (uvs != null && uvs.SequenceEqual(vertices) ? 1 : 0) & (normals != null && normals.SequenceEqual(vertices) ? 1 : 0);
            // True when the faces gave no normal indices; the exploded branch then recomputes
            // normals instead of setting them.
            isPerSubMeshUVSheetEqualTriangles = normals is null || normals.Count == 0;
            int nb = 0;
            
            if (allAreSame != 0)
            {
                // The whole vertex pool goes in, and the triangle index list refers to it
                // directly.
                nb = VerticesInUnitySystem.Length;
                uMesh.SetVertices(VerticesInUnitySystem, 0, nb, updateFlags);
                // The index format is chosen from the index count: more than 65535 entries
                // switches to 32-bit indices.
                uMesh.indexFormat = data.VertexIndices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
                uMesh.SetIndices(data.VertexIndices, MeshTopology.Triangles, 0);
                if (data.NormalIndices.Compare(data.VertexIndices)) uMesh.normals = NormalsInUnitySystem;
                if (data.UVIndices.Compare(data.UVIndices)) uMesh.uv = Uvs;
                
            }
            else
            {
                // Exploded path: one vertex per triangle corner, so UVs and normals with their own
                // indices can be laid out per corner. Six corners from indices [0,1,2,2,1,3] give
                // six vertices.
                Vector3[] exploded = vertices.Select(idx => VerticesInUnitySystem[idx]).ToArray();
                nb = exploded.Length;
                // Indices here run 0..nb-1, so the corner count decides the format; 65536 corners
                // already needs UInt32.
                uMesh.indexFormat = nb > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
                uMesh.SetVertices(exploded, 0, nb, updateFlags);
                if (uvs is not null)
                {
                    uMesh.SetUVs(
                            0,
                            uvs.Select(idx => Uvs.GuardedIndex(idx, Vector2.zero))
                               .ToList()
                    );
                }

                if (!isPerSubMeshUVSheetEqualTriangles)
                {
                    uMesh.SetNormals(normals.Select(idx => NormalsInUnitySystem.GuardedIndex(idx)).ToList());

                }

                // Sequential indices: corner i is vertex i, three per triangle; the bounds are set
                // explicitly further down.
                uMesh.SetIndices(Enumerable.Range(0, nb).ToArray(), MeshTopology.Triangles, 0, true);
                if (isPerSubMeshUVSheetEqualTriangles) uMesh.RecalculateNormals();
            }


            // Hover-only items keep their renderer hidden and take the item material instead of
            // the submesh material.
            bool hover = item.IsBehaviorHoveredOnly();
            Renderer renderer = info.Renderer;
            if (hover && renderer != null)
                renderer.enabled = false;
            // Vertices were recentred in Read, so the bounds sit at the origin with the original
            // size.
            uMesh.bounds = new Bounds(Vector3.zero, InnerBounds.size);
            Material material = data.Material && !hover ? data.Material : item.GetMaterial();
            // Meshes with more than 50,000 or fewer than 48 vertices, and library or segmentation
            // views, get the real mesh at once; all other meshes fall through to the box proxy
            // below.
            if (nb > 50_000 || nb < 48 || context.displayType is VSDisplayContext.DisplayType.LIBRARY or VSDisplayContext.DisplayType.API_LIBRARY or VSDisplayContext.DisplayType.SEGMENTATION_ITEM)
            {
                mf.sharedMesh = uMesh;
                Bounds bounds = uMesh.bounds;
                Vector3 boundsSize = bounds.size;
                int count = uMesh.vertexCount;
                bool meshIsValid = true;
                // The size comes from InnerBounds, so a flat mesh, e.g. one of size (2, 0, 3),
                // counts as invalid here.
                if (boundsSize.x == 0 || boundsSize.y == 0 || boundsSize.z == 0 || !boundsSize.IsValid())
                {
                    DebugUtil.Log(LogType.Error, $"Mesh bounds size of {go.name} is invalid : " + boundsSize);
                    meshIsValid = false;
                } 
                else if (count < 3)
                {
                    DebugUtil.Log(LogType.Error, $"Mesh {go.name} is invalid : number of vertices should be at least 3 but is : {count}");
                    meshIsValid = false;
                }
                else
                {
                    // Adding the MeshCollider may throw on bad geometry; the exception marks the
                    // mesh invalid instead of escaping.
                    try
                    {
                        go.AddComponent<MeshCollider>();
                    }
                    catch (Exception e)
                    {
                        DebugUtil.Log(LogType.Error, $"Mesh {go.name} is invalid : exception caught : " + e.Message);
                        meshIsValid = false;
                    }
                }
                item.UpdateMaterial(renderer, material, info);
                // The box collider is the fallback: it is enabled only when a check failed, so
                // valid meshes are hit through their MeshCollider.
                go.AddComponent<BoxCollider>().enabled = !meshIsValid;
                return uMesh;
            }
            
            // Proxy box spanning InnerBounds around the origin: 24 vertices, four per face so each
            // face carries its own normal, and 36 indices for 12 triangles.
            Mesh invalidMesh = new Mesh();
            var extents = InnerBounds.extents;
            float extentsx = extents.x;
            float extentsy = extents.y;
            float extentsz = extents.z;
            Vector3 pxpypz = new Vector3(extentsx, extentsy, extentsz);
            Vector3 mxpypz = new Vector3(-extentsx, extentsy, extentsz);
            Vector3 pxmypz = new Vector3(extentsx, -extentsy, extentsz);
            Vector3 pxpymz = new Vector3(extentsx, extentsy, -extentsz);
            Vector3 pxmymz = new Vector3(extentsx, -extentsy, -extentsz);
            Vector3 mxpymz = new Vector3(-extentsx, extentsy, -extentsz);
            Vector3 mxmypz = new Vector3(-extentsx, -extentsy, extentsz);
            Vector3 mxmymz = new Vector3(-extentsx, -extentsy, -extentsz);
            Vector3[] invalidVertices = {
            pxmypz, mxmypz, pxpypz, mxpypz, pxpymz, mxpymz, pxmymz, mxmymz,

pxpypz, mxpypz, pxpymz, mxpymz, pxmymz, pxmypz, mxmypz, mxmymz, mxmypz, mxpypz, mxpymz, mxmymz, pxmymz, pxpymz, pxpypz, pxmypz,
        };
            int[] invalidTriangles = {0, 2, 3, 0, 3, 1, 8, 4, 5, 8, 5, 9, 10, 6, 7, 10, 7, 11, 12, 13, 14, 12, 14, 15, 16, 17, 18, 16, 18, 19, 20, 21, 22, 20, 22, 23

        };
            invalidMesh.vertices = invalidVertices;
            invalidMesh.triangles = invalidTriangles;
            // One normal per vertex, in the same order as invalidVertices, four per face.
            invalidMesh.normals = new[]
            {
                Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward, Vector3.up, Vector3.up, Vector3.back,
                Vector3.back, Vector3.up, Vector3.up, Vector3.back, Vector3.back, Vector3.down, Vector3.down, Vector3.down,
                Vector3.down, Vector3.left, Vector3.left, Vector3.left, Vector3.left, Vector3.right, Vector3.right,
                Vector3.right, Vector3.right
            };
            // The proxy is what gets shown, while the real mesh is handed to InitializeRealMesh
            // together with the enabled box collider.
            mf.mesh = invalidMesh;
            item.UpdateMaterial(renderer, material, info);
            
            BoxCollider c = go.AddComponent<BoxCollider>();
            c.enabled = true;
            info.InitializeRealMesh(uMesh, c);
            
            return uMesh;
        }


        #endregion


        /// <summary>
        /// Parses one mesh record in this order: flag string, vertex count and vertices, UV count
        /// and pairs, normal count and normals, then parts that each hold faces. UV or normal
        /// counts of zero or less leave those pools null. A negative vertex or point count, or a
        /// vertex index outside the pool, throws InvalidDataException.
        /// </summary>
        public static PrimInfoOptimized Read(RvDEItem item, BinaryReaderFromJava dis, Model3dLoaderAnalyzer loaderAnalyzer)
        {
            loaderAnalyzer?.StartCounting(Analyzable.RvMeshItemDictionaryFilling);
            Vector3[]? normalsInUnitySystem = null;
            Vector2[]? uvs = null;
            // Flags: "t" means each face point carries a UV index, "n" a normal index and "c" a
            // vertex index; they decide which ints are read per point.
            string ntc = dis.ReadString();
            bool hasTextures = ntc.Contains("t");
            bool hasNormals = ntc.Contains("n");
            bool hasFaces = ntc.Contains("c");
            // Scratch buffers for one face, sized for 15 points, regrown when a face has more and
            // reused across faces.
            int[] facets = new int[15];
            int[] uvFacets = new int[15];
            int[] normalFacets = new int[15];
            // Seeds for the running bounds; with no vertices they stay infinite.
            Vector3 min = Vector3.positiveInfinity;
            Vector3 max = Vector3.negativeInfinity;
            int verticesLength = dis.ReadInt32();
            if (verticesLength < 0)
                throw new InvalidDataException($"Invalid vertex count in mesh data: {verticesLength}");
            Vector3[] tabVerticesLocalInitial = new Vector3[verticesLength];
            loaderAnalyzer?.StartCounting(Analyzable.RvMeshItemReadVertices);
            
            for (int i = 0; i < verticesLength; i++)
            {
                Vector3 vertex = RvIoBinaryRV3D.readCoordinatesBinary(dis, "v1.3").ToUnity();
                tabVerticesLocalInitial[i] = vertex;
                max = Vector3.Max(max, vertex);
                min = Vector3.Min(min, vertex);
            }
            loaderAnalyzer?.EndCounting(Analyzable.RvMeshItemReadVertices);

            loaderAnalyzer?.StartCounting(Analyzable.RvMeshItemReadTextureCoords);
            int textureCoordsLength = dis.ReadInt32();
            if (textureCoordsLength > 0)
            {
                uvs = new Vector2[textureCoordsLength];
                for (int i = 0; i < textureCoordsLength; i++)
                    uvs[i].Set(dis.ReadSingle(), dis.ReadSingle());
            }
            loaderAnalyzer?.EndCounting(Analyzable.RvMeshItemReadTextureCoords);

            loaderAnalyzer?.StartCounting(Analyzable.RvMeshItemReadNormals);
            
            int normalsLength = dis.ReadInt32();
            if (normalsLength > 0)
            {
                normalsInUnitySystem = new Vector3[normalsLength];
                for (int i = 0; i < normalsLength; i++)
                {
                    // Normals are normalized as they are loaded.
                    normalsInUnitySystem[i] = RvIoBinaryRV3D.readCoordinatesBinary(dis, "v1.3").ToUnity().normalized;
                }
            }
            
            loaderAnalyzer?.EndCounting(Analyzable.RvMeshItemReadNormals);
            loaderAnalyzer?.StartCounting(Analyzable.RvMeshItemReadGroupsAndFaces);
            // Default submesh for faces without a usable material, with each list preallocated to
            // three entries per pool vertex.
            SubMeshInfo curMeshInfo = new SubMeshInfo(tabVerticesLocalInitial.Length * 3, null);
            Dictionary<string, SubMeshInfo> meshInfos = new Dictionary<string, SubMeshInfo>();
            meshInfos.Add("default", curMeshInfo);


            // Maps a face's material string to a submesh; only strings containing "::" count, with
            // the name before it and the appearance after. A known name reuses its submesh without
            // rereading the appearance. A new name is added only if the appearance yields a
            // material; otherwise null sends the face to the default submesh.
            SubMeshInfo? ReadMaterialString(string? materialString)
            {
                SubMeshInfo? result = null;
                if (materialString?.Contains("::") == true)
                {
                    Regex.Split(materialString, "::").Deconstruct(out string name, out string appearance, out IList<string> _);
                    if (meshInfos.TryGetValue(name, out SubMeshInfo existing))
                        result = existing;
                    else if (RvDisplay3DManager.CreateAppearanceInstanceFromRawString(appearance, "#", out Material appearanceInstance))
                    {
                        SubMeshInfo subMeshInfo = new SubMeshInfo(tabVerticesLocalInitial.Length * 3, appearanceInstance);
                        meshInfos.Add(name, subMeshInfo);
                        result = subMeshInfo;
                    }
                }
                return result;
            }
            

            int partsLength = dis.ReadInt32();
            for (int i = 0; i < partsLength; i++)
            {
                for (int j = 0, numFaces = dis.ReadInt32(); j < numFaces; j++)
                {
                    
                    Span<int> facetsSpan;
                    Span<int> uvFacetsSpan;
                    Span<int> normalFacetsSpan; 
                    loaderAnalyzer?.StartCounting(Analyzable.RvMeshItemReadMaterial); 
                    int numPoints = dis.ReadInt32();
                    if (numPoints < 0)
                        throw new InvalidDataException($"Invalid face point count in mesh data: {numPoints}");
                    string? materialString = dis.ReadString();
                    var appearanceInstance = ReadMaterialString(materialString);
                    
                    // SubMeshInfo is a struct, but this copy shares the same List instances as the
                    // dictionary entry, so the appends below land in the stored submesh.
                    var current = appearanceInstance ?? curMeshInfo;
                    loaderAnalyzer?.EndCounting(Analyzable.RvMeshItemReadMaterial);
                    
                    // Per-face flags, reset for every face; a -1 UV or normal index clears them
                    // for the rest of that face.
                    bool printUVs = hasTextures;
                    Boolean printNormals = hasNormals;
                    List<int> curFacets = current.VertexIndices;
                    List<int> curUvFacets = current.UVIndices;
                    List<int> curNormalFacets = current.NormalIndices;
                    loaderAnalyzer?.StartCounting(Analyzable.RvMeshItemReadFormat);
                    // The scratch buffers grow only when needed, and the spans limit each face to
                    // its first numPoints slots.
                    if (facets.Length < numPoints)
                    {
                        facets = new int[numPoints];
                        uvFacets = new int[numPoints];
                        normalFacets = new int[numPoints];
                    }
                    facetsSpan = facets.AsSpan(0, numPoints); 
                    uvFacetsSpan = uvFacets.AsSpan(0, numPoints); 
                    normalFacetsSpan = normalFacets.AsSpan(0, numPoints); 
                    for (int k = 1; k <= numPoints; k++)
                    {
                        if (hasFaces)
                        {
                            int idx = dis.ReadInt32();
                            if (idx < 0 || idx >= verticesLength)
                                throw new InvalidDataException($"Vertex index {idx} out of range in mesh data with {verticesLength} vertices");
                            // Point k is stored at slot numPoints - k, so points land in reverse:
                            // points a, b, c, d fill the span as [d, c, b, a].
                            int nidx = normalFacetsSpan.Length - k;
                            facetsSpan[nidx] = idx;
                        }
                        
                        if (hasTextures)
                        {
                            int idx1 = dis.ReadInt32();
                            // Once a -1 UV index appears, printUVs stays false, but the index is
                            // still stored when normals are present, keeping UV slots aligned with
                            // corners.
                            printUVs &= idx1 != -1;
                            if (printUVs || hasNormals)
                            {
                                int n = uvFacetsSpan.Length - k;
                                uvFacetsSpan[n] = idx1;
                            }
                        }
                        
                        if (hasNormals)
                        {
                            int idx2 = dis.ReadInt32();
                            // After a -1 normal index, later normals of the face are not stored,
                            // and since the fan below checks the final flag, the whole face adds
                            // no normal indices.
                            printNormals &= idx2 != -1;
                            if (printNormals)
                            {
                                int n1 = normalFacetsSpan.Length - k;
                                normalFacetsSpan[n1] = idx2;
                            }
                        }
                    }
                    
                    // Fan triangulation from slot 0: a face of n points gives n - 2 triangles. The
                    // reversed span [d, c, b, a] yields (d, c, b) and (d, b, a); faces under three
                    // points add nothing.
                    for (int i1 = 0; i1 < numPoints - 2; i1++)
                    {
                        int[] array = { 0, i1 + 1, i1 + 2 };

                        foreach (int c in array)
                        {
                            curFacets.Add(facetsSpan[c]);
                            // UV indices are added when the face kept valid UVs, or whenever both
                            // UVs and normals are flagged, so the list stays one entry per corner.
                            if (printUVs || hasTextures && hasNormals)
                            {
                                curUvFacets.Add(uvFacetsSpan[c]);
                            }

                            if (printNormals)
                            {
                                curNormalFacets.Add(normalFacetsSpan[c]);
                            }

                        }
                        loaderAnalyzer?.EndCounting(Analyzable.RvMeshItemReadFormat);
                    }
                }
            }
            loaderAnalyzer?.EndCounting(Analyzable.RvMeshItemReadGroupsAndFaces);
            loaderAnalyzer?.EndCounting(Analyzable.RvMeshItemDictionaryFilling);
            loaderAnalyzer?.StartCounting(Analyzable.RvMeshItemDictionaryParsing);
            foreach (SubMeshInfo meshInfo in meshInfos.Values) meshInfo.Finish(hasNormals, hasTextures);

            // The combined matrix is the UnitizeMatrix result times a translation by the centre.
            // Applying it to the recentred vertices gives M(v - c + c) = Mv, the same place the
            // unitized matrix alone puts the raw vertices.
            Matrix4x4 mtxFromRawToHumanCentered = MatrixUtil.UnitizeMatrix(item.m_transformationMatrix, true, true);
            Matrix4x4 mtxFromHumanCenteredToUnite = MatrixUtil.SpawnIdentity();
            Matrix4x4 mtxFromUnitToUnderstandableByUnity = MatrixUtil.SpawnIdentity();
            // Bounding-box centre; e.g. min (0,0,0) and max (2,4,6) give (1,2,3).
            Vector3 center = (max + min) / 2;
            // With zero vertices, min and max keep their infinite seeds and their mean is NaN;
            // when IsValid rejects the centre it is reset to zero, and the log is written only if
            // vertices exist.
            if (!center.IsValid())
            {
                if (verticesLength > 0)
                    Debug.LogFormat(
                            "normally this should not happen, center is invalid, setting it to 0,0,0, but the mesh has {0} vertices",
                            verticesLength);
                center = Vector3.zero;
            }

            mtxFromUnitToUnderstandableByUnity.SetTRS(center, Quaternion.identity, Vector3.one);
            mtxFromHumanCenteredToUnite *= mtxFromRawToHumanCentered;
            mtxFromHumanCenteredToUnite *= mtxFromUnitToUnderstandableByUnity;

            // These bounds use the coordinates before recentring, so their centre equals center;
            // for the example above the size is (2,4,6).
            Vector3 size = (max - min);
            Bounds bound = new Bounds(center: min + size / 2, size);


            // Recentring moves every vertex by -center, so the pool spans -size/2 to size/2.
            for (int index = 0; index < verticesLength; index++)
                tabVerticesLocalInitial[index] -= center;
            
            return new PrimInfoOptimized(meshInfos, tabVerticesLocalInitial)
            {
                InnerBounds = bound,
                IsValid = true,
                NbPoints = verticesLength,
                HasNormals = hasNormals,
                HasTextures = hasTextures,
                MtxTranslate = mtxFromHumanCenteredToUnite.ExtractPosition(),
                MtxScale = mtxFromHumanCenteredToUnite.ExtractScale(),
                MtxRotation = mtxFromHumanCenteredToUnite.ExtractRotation(),
                Position = center,
                NormalsInUnitySystem = normalsInUnitySystem,
                Uvs = uvs
            };
        }
    }

    /// <summary>
    /// Index lists for one submesh, three entries per triangle, pointing into the owning
    /// PrimInfoOptimized pools; copies of the struct share these lists.
    /// </summary>
    [Serializable]
    public struct SubMeshInfo 
    {
        [NotNull] internal List<int> VertexIndices; //where vertices are
        [NotNull] internal List<int> NormalIndices; //where normals indexes are
        [NotNull] internal List<int> UVIndices; //where uvs are
        [CanBeNull] internal Material? Material;
        public SubMeshInfo(int expectedSize, Material? mat)
        {
            UVIndices = new List<int>(expectedSize);
            VertexIndices = new List<int>(expectedSize);
            NormalIndices = new List<int>(expectedSize);
            Material = mat;
        }


        /// <summary>
        /// Hands out the lists themselves, so callers can append to the submesh through them.
        /// </summary>
        public void Deconstruct(out List<int> v, out List<int> uv, out List<int> norm)
        {
            v = VertexIndices;
            uv = UVIndices;
            norm = NormalIndices;
        }

        public void Finish(bool hasNormals, bool hasUV)
        {
        }
    }
}
