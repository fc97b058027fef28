/*
 * Reads an indexed mesh from a binary stream and turns it into per-material vertex buckets ready
 * for mesh building. The reader first takes a description string whose letters decide which
 * per-point indices follow. It then reads the vertex, texture-coordinate and normal arrays,
 * converting axes as it goes. Next come groups of faces, each face with a material string that may
 * carry an inline appearance. After every group is read and triangulated, Deindexation copies each
 * face corner into the bucket for its material, with a running index and a bounding box.
 * skipPrimitiveFromFileBinary reads the same layout without storing it, so the stream stays
 * aligned.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using ViSuSerializing;
using Script.AnalyzingTools;

/*
 * CYCLE : Common -> RVFile -> Item-> 3DModelDisplay -> IndexedGeometry -> *
 */
public class RvPrimIndexedMesh : RvPrimitive
{
    public static readonly int nbVerticesLargeObjectThreshold = 10000;

    public static readonly int minimumPointsPerSideTobeConsiderACylinder = 8;
    public static readonly int minimumPointsTobeConsiderAsSphere = 128;

    public bool checkIfMeshIsExtrudedPolygon = true;
    /// <summary>
    /// Filled in file order by createPrimitiveFromFileBinary and then walked by Deindexation and
    /// getIndexingIndecies.
    /// </summary>
    public List<RvIndexedGroup> indexedGroups = new List<RvIndexedGroup>();
    /// <summary>
    /// Gets every face's vertex indices appended by getIndexingIndecies, duplicates included.
    /// </summary>
    public List<int> indeciesUsed = new List<int>();
    /// <summary>
    /// Maps a face's material name to the Material built from that face's inline appearance.
    /// Whether it is empty decides how Deindexation buckets faces.
    /// </summary>
    public Dictionary<String, Material> appearances = new Dictionary<String, Material>();
    public List<Vector3> verticesLocalUsed = new List<Vector3>();
    public List<Vector2> textureCoordinatesUsed = new List<Vector2>();
    public List<Vector3> normalsLocalUsed = new List<Vector3>();
    public bool bHasNormals;
    public bool bHasTextures;
    /// <summary>
    /// Vertices in read order; face vertex indices point into this array.
    /// </summary>
    public Vector3[] tabVerticesLocalInitial;
    public Vector2[] tabTextureCoordinatesInitial;
    public Vector3[] tabNormalsLocalInitial;

    public int io_currUniquePointLastIndex = -1;
    public int io_currUniqueNormalLastIndex = -1;

    public Dictionary<string, object> io_vertexManager;
    public Dictionary<string, object> io_normalManager;
    public string io_expectedInputLineType;
    public int io_currGroupIndex;
    public int io_currGroupNbFacesTotal;
    public int io_currFaceIndex;
    public int io_currFaceNbPointsTotal;
    public int io_currPointIndex;
    public string io_currDataType;
    public int io_nbGroups;

    public Dictionary<String,VSMeshParameter> m_meshInfos = new Dictionary<String, VSMeshParameter>();

    /// <summary>
    /// Any exception while reading the arrays, groups or faces, or while deindexing, is logged and
    /// turns the whole result into null. Callers therefore get either a fully built mesh or
    /// nothing.
    /// </summary>
    public static RvPrimIndexedMesh createPrimitiveFromFileBinary(ViSuSerializing.BinaryReaderFromJava dis, String keyForError, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        RvPrimIndexedMesh ret = new RvPrimIndexedMesh();
        ret.tabVerticesLocalInitial = null; //tools to optimize memory
        ret.tabNormalsLocalInitial = null;
        ret.tabTextureCoordinatesInitial = null;
        ret.indexedGroups = null;
        float coordX, coordY, coordZ;
        String thisIndexingHasNormalTextureDescription = null;

        try
        {
            // Letters in this string drive the rest of the read: "n" means normals, "t" means
            // texture coordinates, and "c" enables the point-index list. The exact string also
            // selects how many ints are read per face point.
            thisIndexingHasNormalTextureDescription = dis.ReadString();
        }
        catch (Exception e)
        {
            Debug.LogError(keyForError + ": unable to properly Read binary file => " + e);
            Debug.LogError(e);
            return null;
        }
        ret.bHasNormals = thisIndexingHasNormalTextureDescription.Contains("n");
        ret.bHasTextures = thisIndexingHasNormalTextureDescription.Contains("t");
        //lecture des points du mesh
        try
        {
            // A negative count is rejected here. The FormatException is caught below, so the
            // method logs it and returns null.
            int nbPoints = dis.ReadInt32();
            if (nbPoints < 0)
            {
                throw new FormatException(keyForError + ": negative vertex count " + nbPoints);
            }
            // The arrays grow with the data actually present in the stream
            List<Vector3> readVertices = new List<Vector3>();
            for (int i = 0; i < nbPoints; i++)
            {
                // Converts each point on read: X is negated, and the file's second and third
                // values become Z and Y. A stored (1, 2, 3) becomes Vector3(-1, 3, 2).
                coordX = -dis.ReadSingle();
                coordZ = dis.ReadSingle();
                coordY = dis.ReadSingle();
                readVertices.Add(new Vector3(coordX, coordY, coordZ));
            }
            ret.tabVerticesLocalInitial = readVertices.ToArray();

            int nbTextures = dis.ReadInt32();
            // A zero or negative count leaves tabTextureCoordinatesInitial null.
            if (nbTextures > 0)
            {
                List<Vector2> readTexCoords = new List<Vector2>();
                for (int i = 0; i < nbTextures; i++)
                {
                    coordX = dis.ReadSingle();
                    coordY = dis.ReadSingle();
                    readTexCoords.Add(new Vector2(coordX, coordY));
                }
                ret.tabTextureCoordinatesInitial = readTexCoords.ToArray();
            }

            int nbNormals = dis.ReadInt32();
            if (nbNormals > 0)
            {
                List<Vector3> readNormals = new List<Vector3>();
                for (int i = 0; i < nbNormals; i++)
                {
                    // Normals get the same axis swap and X negation as vertices, then are
                    // normalized. A stored (0, 0, 2) becomes (0, 1, 0).
                    coordX = -dis.ReadSingle();
                    coordZ = dis.ReadSingle();
                    coordY = dis.ReadSingle();
                    Vector3 normalNotNorm = new Vector3(coordX, coordY, coordZ);
                    normalNotNorm.Normalize();
                    readNormals.Add(new Vector3(normalNotNorm[0], normalNotNorm[1], normalNotNorm[2]));
                }
                ret.tabNormalsLocalInitial = readNormals.ToArray();
            }

            //lecture des groupes
            ret.indexedGroups = new List<RvIndexedGroup>();

            int nbGroups = dis.ReadInt32();

            for (int i = 0; i < nbGroups; ++i)
            {
                RvIndexedGroup gr = new RvIndexedGroup("");
                ret.indexedGroups.Add(gr);

                int nbFaces = dis.ReadInt32();

                for (int j = 0; j < nbFaces; ++j)  //lecture des faces
                {
                    int nbPointsPerFaces = dis.ReadInt32();
                    string faceInfo = dis.ReadString();
                    string materialName = faceInfo;
                    //check if there is an appearance specific for this face: "matNameGroup::App1" or "matNameGroup::App1::count"
                    //check if an appearance has to be extracted from this line
                    if (faceInfo != null && !faceInfo.Equals("null") && faceInfo.Contains("::"))
                    {
                        string[] tabFaceInformation = Regex.Split(faceInfo, "::");
                        materialName = tabFaceInformation[0].Trim();
                        string appearanceForThisFace = tabFaceInformation[1].Trim();
                        // The "APP IS CUSTOM" metadata is added once, on the first appearance
                        // starting with "[CUSTOM]". Deindexation later uses it to decide whether
                        // to create the "default" bucket.
                        if ((appearanceForThisFace != null) && (appearanceForThisFace.StartsWith("[CUSTOM]")) && (!ret.metadataset.getMetadataManager().ContainsKey("APP IS CUSTOM")))
                        {
                            ret.metadataset.addMetadata("APP IS CUSTOM", "1");
                        }
                        Material custom = RvDisplay3DManager.CreateAppearanceInstanceFromRawString(tabFaceInformation[1].Trim(), "#");
                        if (custom != null)
                        {
                            if (ret.appearances == null)
                            {
                                ret.appearances = new Dictionary<string, Material>();
                            }
                            // Several faces may give the same material name with an appearance;
                            // the last one read is kept.
                            ret.appearances[materialName] = custom;
                        }
                    }

                    List<int> tabIntIndexPoints = null, tabIntIndexTexCoords = null, tabIntIndexNormals = null;
                    if (thisIndexingHasNormalTextureDescription.Contains("c"))
                        tabIntIndexPoints = new List<int>();
                    if (thisIndexingHasNormalTextureDescription.Contains("t"))
                        tabIntIndexTexCoords = new List<int>();
                    if (thisIndexingHasNormalTextureDescription.Contains("n"))
                        tabIntIndexNormals = new List<int>();
                    // bF and bN start true only if the description has "t" or "n", and are reset
                    // for each face. A -1 index turns the flag off for the rest of the face, and
                    // the face then gets null for that index list.
                    bool bF = thisIndexingHasNormalTextureDescription.Contains("t"), bN = thisIndexingHasNormalTextureDescription.Contains("n");
                    switch (thisIndexingHasNormalTextureDescription)
                    {
                        // Each corner holds point, texture and normal ints. Only a -1 normal drops
                        // the normal list; a -1 texture index is kept and later becomes a zero UV
                        // in Deindexation. For example, normals 5, -1, 7 give: 5 is added, -1
                        // turns bN off, 7 is skipped, and the face gets no normals.
                        case "ctn":
                            for (int k = 0; k < nbPointsPerFaces; ++k)  //lecture des indexs
                            {
                                tabIntIndexPoints.Add(dis.ReadInt32());
                                int currentTexIndex = dis.ReadInt32();
                                tabIntIndexTexCoords.Add(currentTexIndex);
                                int currentNormalIndex = dis.ReadInt32();
                                if (!(currentNormalIndex == -1) && bN)
                                    tabIntIndexNormals.Add(currentNormalIndex);
                                else
                                    bN = false;
                            }
                            // Reversing each index list flips the face's winding, matching the
                            // mirror introduced by negating X on read.
                            tabIntIndexPoints.Reverse();
                            tabIntIndexNormals.Reverse();
                            tabIntIndexTexCoords.Reverse();
                            break;
                        case "ct":
                            for (int k = 0; k < nbPointsPerFaces; ++k)  //lecture des indexs
                            {
                                tabIntIndexPoints.Add(dis.ReadInt32());
                                int currentTexIndex = dis.ReadInt32();
                                if (!(currentTexIndex == -1) && bF)
                                    tabIntIndexTexCoords.Add(currentTexIndex);
                                else
                                    bF = false;
                            }
                            tabIntIndexPoints.Reverse();
                            tabIntIndexTexCoords.Reverse();
                            break;
                        case "cn":
                            for (int k = 0; k < nbPointsPerFaces; ++k)  //lecture des indexs
                            {
                                tabIntIndexPoints.Add(dis.ReadInt32());
                                int currentNormalIndex = dis.ReadInt32();
                                if (!(currentNormalIndex == -1) && bN)
                                    tabIntIndexNormals.Add(currentNormalIndex);
                                else
                                    bN = false;
                            }
                            tabIntIndexPoints.Reverse();
                            tabIntIndexNormals.Reverse();
                            break;
                        case "c":
                            for (int k = 0; k < nbPointsPerFaces; ++k)  //lecture des indexs
                            {
                                tabIntIndexPoints.Add(dis.ReadInt32());
                            }
                            tabIntIndexPoints.Reverse();
                            break;
                        // Any other description string reads no index values for the face.
                        default:
                            break;
                    }
                    RvIndexedFace currentFace = new RvIndexedFace(tabIntIndexPoints, bF ? tabIntIndexTexCoords : null, bN ? tabIntIndexNormals : null, materialName);


                    gr.addFace(currentFace);
                }
                // Called per group, after all of that group's faces have been added.
                gr.triangulate();

            }
            // Runs after every group is read, so the bucket layout sees all faces.
            Deindexation(ret);
        }
        catch (Exception e)
        {
            Debug.LogError(e);

            return null;
        }
        return ret;
    }
    /// <summary>
    /// Each face corner is copied as a separate vertex, so no vertex is shared. Each bucket's
    /// indices are simply 0, 1, 2, and so on: two triangles in one bucket give six vertices and
    /// indices 0 through 5.
    /// </summary>
    private static void Deindexation(RvPrimIndexedMesh prim)
    {
        int currFaceIndex = 0;
        try
        {
			prim.m_meshInfos = new Dictionary<String, VSMeshParameter>(prim.appearances.Count);
			// Find out how many materials we have to handle
			foreach (KeyValuePair<String, Material> matPair in prim.appearances)
			{
				String material = matPair.Key;
				// There is one bucket per appearance key. A face whose material has no appearance
				// entry gets its own bucket below when appearances is not empty.
				prim.m_meshInfos.Add(material, new VSMeshParameter());
			}
			// Also add default material if material is not custom
			if (prim.metadataset.getMetadata("APP IS CUSTOM") == null)
			{
				// "default" is only created when no custom appearance was flagged. It is the
				// bucket used for every face when appearances is empty.
				prim.m_meshInfos.Add("default", new VSMeshParameter());
			}

			// Build the mesh
			foreach (RvIndexedGroup currentGroup in prim.indexedGroups) {
				foreach (RvIndexedFace currentFace in currentGroup.faces) {
					// Get the material of the mesh
					string material = currentFace.material;
					Material materialForMesh = null;
					Material currMatFromStorage;
					if(prim.appearances.TryGetValue(material, out currMatFromStorage)) {
						materialForMesh = currMatFromStorage;
					}
					// Get the mesh info associated with this face
					VSMeshParameter meshInfo = null;
					// With appearances present, faces are bucketed by their material name, and new
					// buckets are created on demand for names that have no appearance. Otherwise
					// every face goes to "default".
					if(prim.appearances.Count > 0) {
						if (!prim.m_meshInfos.TryGetValue(material, out meshInfo)) {
							meshInfo = new VSMeshParameter();
							prim.m_meshInfos.Add(material, meshInfo);
						}
					}else {
						meshInfo = prim.m_meshInfos["default"];
					}

					// From this mesh info retreive the mesh data we need to build the face mesh
					List<Vector3> vertices = meshInfo.vertices;
					// vertices centered is no longer used to build meshes
					List<Vector3> verticesCentered = meshInfo.verticesCentered;
					List<Vector3> normals = meshInfo.normals;
					List<Vector2> TextureCoordinates = meshInfo.TextureCoordinates;
					List<int> indices = meshInfo.indices;

					// Set the material for the mesh to draw  (every face can have a different material, so we change material/mesh and handle the case we reuse an existing one)
					meshInfo.meshRend = materialForMesh;

					// Get the bounding box of the mesh
					RvBox tempBox = meshInfo.boundingBox;

					for (int vertexIndex = 0; vertexIndex < currentFace.vertexIndices.Count; vertexIndex++) {
						// Object Coords
						if (currentFace.vertexIndices != null) {
							int index = currentFace.vertexIndices[vertexIndex];
							Vector3 tempVec = prim.tabVerticesLocalInitial[index];
							tempBox.add(tempVec);
							vertices.Add(tempVec);
						}
						// Normals
						if (prim.bHasNormals) {
							if (currentFace.normalIndices != null) {
								int normalIndex = currentFace.normalIndices[vertexIndex];
								Vector3 n0 = prim.tabNormalsLocalInitial[normalIndex];
								normals.Add(n0);
							}
						}
						// UV
						if (prim.bHasTextures) {
							if (currentFace.textureCoordinateIndices != null && currentFace.textureCoordinateIndices.Count > 0) {
								int texCoordIndex = currentFace.textureCoordinateIndices[vertexIndex];
								Vector2 uv0 = new Vector2();
								// A -1 texture index, which the "ctn" read keeps, yields a zero UV
								// here, so UVs stay one per vertex.
								if (texCoordIndex != -1) {
									uv0 = prim.tabTextureCoordinatesInitial[texCoordIndex];
								}
								TextureCoordinates.Add(uv0);
							}

						}
						// Indices
						indices.Add(meshInfo.indeciesCpt);
						meshInfo.indeciesCpt++;
					}
					currFaceIndex++;
				}
			}

			// Compute centered vertices
			foreach (KeyValuePair<String,VSMeshParameter> pair in prim.m_meshInfos)
			{
				String meshName = pair.Key;
				VSMeshParameter meshData = pair.Value;
				// Get needed data for this mesh
				List<Vector3> verticesForCentered = meshData.vertices;
				List<Vector3> verticesCtredMesh = meshData.verticesCentered;
				// Patch centers
				RvBox curBox = meshData.boundingBox;
				// Subtracts the bucket's bounding-box center from each vertex. This can only run
				// after all faces have been added, because the box must be complete first.
				foreach (Vector3 v in verticesForCentered)
				{
					Vector3 nv = new Vector3();
					nv = v - curBox.center();
					verticesCtredMesh.Add(nv);
				}
			} // End foreach mesh
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            Debug.LogError(e);
            // Rethrows after logging, so createPrimitiveFromFileBinary's catch returns null.
            throw;
        }
    }

    /// <summary>
    /// implementations spécifiques primitives indexés
    /// </summary>

    public static void getIndexingIndecies(RvPrimIndexedMesh prim)
    {
        // Appends to the existing list without clearing it, so each call adds every index again.
        foreach(RvIndexedGroup group in prim.indexedGroups)
        {
            foreach(RvIndexedFace face in group.faces)
            {
                prim.indeciesUsed.AddRange(face.vertexIndices);
            }
        }
    }

    /// <summary>
    /// Consumes exactly the bytes createPrimitiveFromFileBinary would read, so the next record
    /// starts at the right position. Errors are logged and not rethrown.
    /// </summary>
    public static void skipPrimitiveFromFileBinary(ViSuSerializing.BinaryReaderFromJava dis, String keyForError)
    {
        try
        {
            String thisIndexingHasNormalTextureDescription = dis.ReadString();
            int nbPoints = dis.ReadInt32();
            for (int i = 0; i < nbPoints; i++)
            {
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
            }

            int nbTextures = dis.ReadInt32();

            if (nbTextures > 0)
            {
                for (int i = 0; i < nbTextures; i++)
                {
                    dis.ReadSingle();
                    dis.ReadSingle();
                }
            }

            int nbNormals = dis.ReadInt32();

            if (nbNormals > 0)
            {
                for (int i = 0; i < nbNormals; i++)
                {
                    dis.ReadSingle();
                    dis.ReadSingle();
                    dis.ReadSingle();
                }
            }

            int nbGroups = dis.ReadInt32();
            for (int i = 0; i < nbGroups; i++)
            {
                int nbFaces = dis.ReadInt32();

                for (int j = 0; j < nbFaces; j++)
                {
                    int nbPointsPerFaces = dis.ReadInt32();

                    dis.ReadString();

                    switch (thisIndexingHasNormalTextureDescription)
                    {
                        case "ctn":
                            for (int k = 0; k < nbPointsPerFaces; k++)
                            {
                                dis.ReadInt32();
                                dis.ReadInt32();
                                dis.ReadInt32();
                            }
                            break;
                        case "ct":
                            for (int k = 0; k < nbPointsPerFaces; k++)
                            {
                                dis.ReadInt32();
                                dis.ReadInt32();
                            }
                            break;
                        case "cn":
                            for (int k = 0; k < nbPointsPerFaces; k++)
                            {
                                dis.ReadInt32();
                                dis.ReadInt32();
                            }
                            break;
                        case "c":
                            for (int k = 0; k < nbPointsPerFaces; k++)
                            {
                                dis.ReadInt32();
                            }
                            break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(keyForError + ": unable to properly Read binary file => " + e);
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Holds one material bucket's unshared vertex data, filled by Deindexation.
    /// </summary>
    public class VSMeshParameter
    {
        public int indeciesCpt = 0;
        // Mesh data
        public List<Vector3> vertices = new List<Vector3>();
        public List<Vector3> verticesCentered = new List<Vector3>();
        public List<Vector3> normals = new List<Vector3>();
        public List<Vector2> TextureCoordinates = new List<Vector2>();
        public List<int> indices = new List<int>();
        public RvBox boundingBox = new RvBox();
        // Associated material
        public Material meshRend;

        /// <summary>
        /// Rebuilds indices as 0 to vertices.Count-1, the same sequence Deindexation produces;
        /// three vertices give [0, 1, 2].
        /// </summary>
        public void ComputeIndices()
        {
            indices.Clear();
            indices.Capacity = vertices.Count;

            for (int i = 0; i < vertices.Count; i++)
            {
                indices.Add(i);
            }
        }
    }
}
