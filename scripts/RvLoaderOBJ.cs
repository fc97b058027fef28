/*
 * Loads a Wavefront OBJ mesh, and the material libraries it names, into a hierarchy of Unity
 * GameObjects, all inside the constructor. Each line is split and dispatched by its tag: vertex
 * and normal lines fill position lists, and face lines add reversed index lists to the current
 * group. Group, object and usemtl lines flush the faces gathered so far. A flush resolves the
 * current group's new faces into one position and normal per corner; in BY_MATERIAL mode it also
 * appends them to a buffer keyed by the material then active. After the last line a final flush
 * runs, and each buffer becomes one child mesh under a root GameObject named after the source.
 */
using Script.General.Managers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;
using VS.Util;

#region class RvLoaderOBJ

public class RvLoaderOBJ
{
    #region RvLoaderOBJ private memebers

    protected Vector3[] m_tabVertex;
    protected string[] m_tabTextureCoords;
    protected Vector3[] m_tabNormals;

    /// <summary>
    /// Positions in file order with axes remapped by parsePoint. Face indices are 1-based, so index
    /// 1 refers to element 0 here.
    /// </summary>
    protected List<Vector3> m_vertices = new();
    protected List<string> m_textureCoodinates = new();
    protected List<Vector3> m_normals = new();

    protected string m_rootPath;
    protected string m_completeFilename;
    protected string m_shortFilenameNoExtension;
    protected string m_fullPath;


    protected int m_nbPoints;
    protected int m_nbTriangles;

    /// <summary>
    /// Groups by name. It always contains "default", created in the constructor, which collects
    /// faces seen before any named group and after a "g" line with no single name.
    /// </summary>
    protected Dictionary<string, RvIndexedGroup> m_groups = new();
    protected RvIndexedGroup m_currentGroup = new("default");

    /// <summary>
    /// Material active for new faces and for flushes. It changes only on "usemtl" and starts as
    /// "default", which has a matching entry in m_materials, so faces before any usemtl still find
    /// a material.
    /// </summary>
    protected string m_currentMaterial = "default";
    protected Dictionary<string, MeshRenderer> m_appearances = new();

    protected Dictionary<string, Material> m_materials = new();
    /// <summary>
    /// Number of lines read so far. It is incremented after a line is parsed, so error messages
    /// report the zero-based index of the failing line.
    /// </summary>
    protected long m_lineIndex;

    /// <summary>
    /// Length of the identity index table every new loader allocates. It is static, so a change
    /// affects only loaders constructed afterwards, and it must be at least the largest
    /// per-material corner count.
    /// </summary>
    public static int indicesCacheSize = 100000000;

    /// <summary>
    /// Entry i holds i. createGameObject copies a prefix of it as the index buffer instead of
    /// building one per mesh.
    /// </summary>
    public int[] m_indices;

    protected bool m_bAbortLoad = false;

    bool m_bEnd = false;

    protected Vector3 m_objectCenterCoordinates;

    public Vector3 objectCenterCoordinates()
    {
        return m_objectCenterCoordinates;
    }

    public Vector3[] getTabVertex()
    {
        return m_tabVertex;
    }

    public string[] getTabTextureCoords()
    {
        return m_tabTextureCoords;
    }

    public Vector3[] getTabNormals()
    {
        return m_tabNormals;
    }

    public List<string> getTextureCoordinates()
    {
        return m_textureCoodinates;
    }

    public List<Vector3> getNormals()
    {
        return m_normals;
    }

    public Dictionary<string, RvIndexedGroup> getGroups()
    {
        return m_groups;
    }

    GameObject m_gameobjRoot;

    public GameObject getGameObjectRoot()
    {
        return m_gameobjRoot;
    }

    public Dictionary<string, MeshRenderer> getAppearances()
    {
        return m_appearances;
    }

    public int nbPoints()
    {
        return m_nbPoints;
    }

    public int nbTriangles()
    {
        return m_nbTriangles;
    }

    #endregion

    private bool m_bLoaded;

    private readonly GameObject m_default3DModelPrefab = null;

    /// <summary>
    /// Chooses what a flush does with the resolved corners; see newGroupProcessing.
    /// </summary>
    public ObjStructrureType m_objStructureType;

    // Use this for initialization
    public RvLoaderOBJ(string path, ObjStructrureType objStructrureType)
    {
        GlobalManager s_globalManager = GlobalManager.Instance;
        // This prefab is instantiated once per material mesh, and its MeshFilter and MeshRenderer
        // are fetched there, so it needs both components.
        m_default3DModelPrefab = s_globalManager.GetResources().default3DModelPrefab;

        m_objStructureType = objStructrureType;
        m_vertices = new List<Vector3>();
        m_tabVertex = null; // to erase previous parse results if any
        m_textureCoodinates = new List<string>();
        m_normals = new List<Vector3>();
        m_groups = new Dictionary<string, RvIndexedGroup>();
        m_currentGroup = new RvIndexedGroup("default");
        m_groups.Add("default", m_currentGroup);
        m_appearances = new Dictionary<string, MeshRenderer>();
        m_currentMaterial = "default";
        m_appearances.Add(m_currentMaterial, new MeshRenderer());
        m_materials = new Dictionary<string, Material>();
        // The fallback material uses the Standard shader, looked up by name at run time.
        m_materials.Add(m_currentMaterial, new Material(Shader.Find("Standard")));


        m_indices = new int[indicesCacheSize];
        for (int i = 0; i < indicesCacheSize; i++)
            m_indices[i] = i;


        // The extension check is exact and case-sensitive, so "model.OBJ" is rejected with the
        // same ArgumentException as a missing path.
        if (Path.GetExtension(path).Equals(".obj"))
        {
            if (File.Exists(path))
            {
                m_rootPath = Path.GetDirectoryName(path);
                m_completeFilename = Path.GetFileName(path);
                m_shortFilenameNoExtension = Path.GetFileNameWithoutExtension(path);
                m_fullPath = Path.GetFullPath(path);
                m_gameobjRoot = new GameObject();
                m_gameobjRoot.AddComponent<MeshRenderer>();
                // The root takes the name without extension, e.g. "chair" for "models/chair.obj",
                // and every per-material child is parented to it.
                m_gameobjRoot.name = m_shortFilenameNoExtension;

                using StreamReader reader = new StreamReader(path);
                try
                {
                    //On lit l'objet ligne par ligne
                    while (reader.ReadLine() is { } line)
                    {
                        parseObjectLine(line);
                        m_lineIndex++;
                    }

                    // The last group has no following g, o or usemtl line to flush it, so it is
                    // flushed here before any mesh is built.
                    newGroupProcessing();

                    foreach (VSMeshBuildingDict meshBuildingDict in m_meshBuildingDictMap.Values)
                    {
                        // Meshes are built only after the whole source is read, because one
                        // material's faces may be spread over several groups.
                        createGameObject(meshBuildingDict);
                    }


                    m_bEnd = true;
                    m_bLoaded = true;
                    // The raw position and normal lists are released once the meshes are built, so
                    // no parse or flush method may be called on this loader after construction.
                    m_vertices = null;
                    m_normals = null;
                }
                catch (IOException e)
                {
                    throw new IOException("Error During the obj reading");
                }
            }
            else
            {
                throw new System.ArgumentException("can't find this file: " + path);
            }
        }
        else
        {
            throw new System.ArgumentException("can't find this file: " + path);
        }
    }

    #region RvLoaderOBJ tools (static functions)

    // parsePoint
    public static Vector3 parsePoint(List<string> pointInfoToRead)
    {
        Vector3 vReturnedValue = new Vector3();

        try
        {
            // posX
            float ax = float.Parse(pointInfoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
            // posY
            float ay = float.Parse(pointInfoToRead[1], NumberStyles.Any, CultureInfo.InvariantCulture);
            // posZ
            float az = float.Parse(pointInfoToRead[2], NumberStyles.Any, CultureInfo.InvariantCulture);

            // Remaps the axes as (x, y, z) -> (-x, z, y), e.g. "v 1 2 3" becomes (-1, 3, 2).
            // parseNormal applies the same mapping, so normals stay consistent with positions.
            vReturnedValue = new Vector3(-ax, az, ay);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParsePoint");
        }


        return vReturnedValue;
    }

    public static Vector3 parseNormal(List<string> pointInfoToRead)
    {
        Vector3 vReturnedValue = new Vector3();

        try
        {
            // posX
            float ax = float.Parse(pointInfoToRead[0], NumberStyles.Any, CultureInfo.InvariantCulture);
            // posY
            float ay = float.Parse(pointInfoToRead[1], NumberStyles.Any, CultureInfo.InvariantCulture);
            // posZ
            float az = float.Parse(pointInfoToRead[2], NumberStyles.Any, CultureInfo.InvariantCulture);

            vReturnedValue = new Vector3(-ax, az, ay);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseNormal");
        }


        return vReturnedValue;
    }


    // parseFace
    public bool parseFace(List<string> pointInfoToRead)
    {
        try
        {
            List<int> vertexIndices = new();
            List<int> normalIndices = new();
            List<int> texCoordIndices = new();

            foreach (string str in pointInfoToRead)
            {
                // Each corner is "v", "v/vt", "v//vn" or "v/vt/vn". An empty part, such as the
                // middle one in "v//vn", adds nothing to that list.
                string[] indexParts = str.Split('/');
                if (!indexParts[0].Equals(""))
                {
                    int index = int.Parse(indexParts[0]);
                    if (index < 0)
                        index += m_vertices.Count + 1;
                    vertexIndices.Add(index);
                }

                if ((indexParts.Length >= 2) && (!indexParts[1].Equals("")))
                {
                    int index = int.Parse(indexParts[1]);
                    if (index < 0)
                        index += m_textureCoodinates.Count + 1;
                    texCoordIndices.Add(index);
                }

                if (indexParts.Length == 3)
                {
                    if (!indexParts[2].Equals(""))
                    {
                        int index = int.Parse(indexParts[2]);
                        if (index < 0)
                            index += m_normals.Count + 1;
                        normalIndices.Add(index);
                    }
                }
            }

            // Texture or normal indices are kept only if every corner has one. A face that gives
            // normals on some corners but not others loses all its normals.
            if ((texCoordIndices.Count != 0) && (texCoordIndices.Count != vertexIndices.Count))
                texCoordIndices.Clear();
            if ((normalIndices.Count != 0) && (normalIndices.Count != vertexIndices.Count))
                normalIndices.Clear();

            // A face needs at least three vertex corners; shorter ones are dropped and the method
            // returns false.
            if (vertexIndices.Count > 2)
            {
                List<int> verticesFlipped = new List<int>();
                // Corners are stored in reverse, so "f 1 2 3" becomes 3, 2, 1 and the winding is
                // opposite to the file's. Normals are reversed too, so each stays paired with its
                // vertex.
                for (int i = vertexIndices.Count - 1; i >= 0; i--)
                    verticesFlipped.Add(vertexIndices[i]);
                List<int> normFlipped = new List<int>();
                for (int i = normalIndices.Count - 1; i >= 0; i--)
                    normFlipped.Add(normalIndices[i]);
                // The face keeps the material active at parse time, as its group's mesh does: a
                // "usemtl" line flushes the faces drawn before it.
                m_currentGroup.addFace(new RvIndexedFace(verticesFlipped, texCoordIndices, normFlipped,
                    m_currentMaterial));
                return true;
            }
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseFace");
        }

        return false;
    }
    
    /// <summary>
    /// Accumulates one position and one normal per triangle corner for one material, across every
    /// flushed group. id is 1-based in order of creation and becomes the child's name suffix.
    /// </summary>
    public class VSMeshBuildingDict
    {
        public string id = "";
        public string materialName = "";
        public List<Vector3> verticesList = new List<Vector3>();
        public List<Vector3> normalList = new List<Vector3>();
    }

    public enum ObjStructrureType
    {
        FULL = 0,
        ONE = 1,
        BY_MATERIAL = 2
    }

    public void newGroupProcessingByMaterial()
    {
        
        // Nothing was resolved since the last flush, e.g. after two "g" lines in a row, so no
        // buffer is created for a material with no faces.
        if (m_verticesInCurrentGroup.Count == 0)
            return;
        

        VSMeshBuildingDict meshBuildingDict = null;


        // The key is the material in effect when the group is flushed; a "usemtl" line flushes
        // first, so every face flushed here was drawn with that material.
        if (m_meshBuildingDictMap.ContainsKey(m_currentMaterial))
            meshBuildingDict = m_meshBuildingDictMap[m_currentMaterial];
        else
        {
            meshBuildingDict = new VSMeshBuildingDict();
            meshBuildingDict.materialName = m_currentMaterial;
            // Ids count buffers: the first material seen gets "1", the second "2", and so on.
            meshBuildingDict.id = (m_meshBuildingDictMap.Count + 1).ToString()!;

            m_meshBuildingDictMap.Add(m_currentMaterial, meshBuildingDict);
        }

        
        meshBuildingDict.verticesList.AddRange(m_verticesInCurrentGroup);
        meshBuildingDict.normalList.AddRange(m_normalsInCurrentGroup);
        //resert des list des vertices / normals du group courant
        m_verticesInCurrentGroup = new List<Vector3>();
        m_normalsInCurrentGroup = new List<Vector3>();
        
    }

    private void createGameObject(VSMeshBuildingDict meshBuildingDict)
    {
        
        int nbVertice = meshBuildingDict.verticesList.Count;
        
        // Each vertex is its own index, so the count is a multiple of three: faces with more than
        // three corners are split into triangles as their group is flushed.
        int[] auxList = new int[nbVertice];
        // Copies the identity prefix, e.g. 6 corners give indices 0 to 5, which is two triangles.
        Array.ConstrainedCopy(m_indices, 0, auxList, 0, nbVertice);
        for (int i = m_indices.Length; i < nbVertice; i++)
            auxList[i] = i;
 
        RvBox box = new RvBox();
        List<Vector3> verticesFromNormToUnity = new();
        foreach (Vector3 vect in meshBuildingDict.verticesList)
        {
            Vector3 curVertice = MatrixUtil.FromNormalToUnitySystem(vect);
            // The box is fed the converted positions, so its center is in the same space as the
            // mesh.
            box.add(curVertice);
            verticesFromNormToUnity.Add(curVertice);
        }

        Vector3 boxCenter = box.center();

        for (int i = 0; i < verticesFromNormToUnity.Count; i++)
        {
            // Vertices are made relative to the box center, and the child is instantiated at that
            // center, so the pivot sits in the geometry. With a center of (4,0,0), a corner at
            // (6,0,0) is stored as (2,0,0) and the object is placed at (4,0,0).
            verticesFromNormToUnity[i] -= boxCenter;
        }


        List<Vector3> normalsFromNormToUnity = new List<Vector3>();
        foreach (Vector3 norm in meshBuildingDict.normalList)
        {
            normalsFromNormToUnity.Add(MatrixUtil.FromNormalToUnitySystem(norm));
        }

        GameObject meshBuilder = GameObject.Instantiate(m_default3DModelPrefab, boxCenter, Quaternion.identity);
        meshBuilder.GetComponent<MeshFilter>().mesh = new Mesh();
        // 32-bit indices lift the 65,535-vertex limit of the default 16-bit format, which a large
        // material buffer can exceed.
        meshBuilder.GetComponent<MeshFilter>().mesh.indexFormat = IndexFormat.UInt32;

        Material material = meshBuilder.gameObject.GetComponent<Renderer>().material;
        // The name must be a key in m_materials, which holds the default entry and whatever mtllib
        // lines defined. A usemtl naming a material never defined makes this lookup throw
        // KeyNotFoundException.
        material = m_materials[meshBuildingDict.materialName];
        meshBuilder.GetComponent<MeshRenderer>().material = material;
        // Children are named after the root plus the buffer id, e.g. "chair_2".
        meshBuilder.gameObject.name = m_gameobjRoot.name + "_" + meshBuildingDict.id;
        
        Mesh mesh = meshBuilder.GetComponent<MeshFilter>().mesh;
        mesh.SetVertices(verticesFromNormToUnity);
        mesh.SetNormals(normalsFromNormToUnity);
        mesh.SetIndices(auxList, MeshTopology.Triangles, 0);
        // SetParent keeps the world position by default, so the child stays at the box center
        // under the root.
        meshBuilder.transform.SetParent(m_gameobjRoot.transform);
        
    }


    /// <summary>
    /// Per-material buffers keyed by material name. Flushes fill them, and they are read once after
    /// the last line.
    /// </summary>
    protected Dictionary<string, VSMeshBuildingDict> m_meshBuildingDictMap = new Dictionary<string, VSMeshBuildingDict>();
    /// <summary>
    /// Corners resolved by the latest flush and not yet handed to a buffer.
    /// </summary>
    List<Vector3> m_verticesInCurrentGroup = new List<Vector3>();
    List<Vector3> m_normalsInCurrentGroup = new List<Vector3>();
    // Faces of each group already flushed, so a group named again flushes only its new faces.
    Dictionary<RvIndexedGroup, int> m_flushedFaceCounts = new Dictionary<RvIndexedGroup, int>();
    public void newGroupProcessing()
    {
        // Resolving runs before the switch in every mode, so the group's faces count as flushed
        // even when nothing is buffered.
        getVerticeAndNormalOfCurrentGroup();
        // FULL and ONE only resolve corners; BY_MATERIAL is the mode that fills the per-material
        // buffers.
        switch (m_objStructureType)
        {
            case ObjStructrureType.FULL:
                break;
                
            case ObjStructrureType.ONE:
                break;
                
            case ObjStructrureType.BY_MATERIAL:
                newGroupProcessingByMaterial();
                break;
        }
    }

    /// <summary>
    /// Resolves the 1-based face indices of the faces added since the group's last flush into
    /// actual positions and normals, one entry per face corner.
    /// </summary>
    public void getVerticeAndNormalOfCurrentGroup()
    {
        // A group not yet in the dictionary gets 0, so its first flush covers all its faces.
        m_flushedFaceCounts.TryGetValue(m_currentGroup, out int flushed);
        // Faces flushed before are triangles already, so only the new ones are split.
        m_currentGroup.triangulate();
        foreach (RvIndexedFace face in m_currentGroup.faces.GetRange(flushed, m_currentGroup.faces.Count - flushed))
        {
            foreach (int index in face.vertexIndices)
            {
                // Face indices start at 1, hence the -1: index 1 reads m_vertices[0].
                Vector3 currentVertex = m_vertices[index - 1];
                m_verticesInCurrentGroup.Add(currentVertex);
            }
            foreach (int index in face.normalIndices ?? new List<int>())
            {
                Vector3 currentNormal = m_normals[index - 1];
                m_normalsInCurrentGroup.Add(currentNormal);
            }
        }
        // The count is recorded after triangulation, so a group reopened later, as in "g a", "g
        // b", "g a", resumes from its first unflushed face.
        m_flushedFaceCounts[m_currentGroup] = m_currentGroup.faces.Count;
    }

    // parseLineGroup
    public RvIndexedGroup parseLineGroup(List<string> pointInfoToRead, RvIndexedGroup currentGroup,
        Dictionary<string, RvIndexedGroup> groups)
    {
        RvIndexedGroup returnedValue = null;
        // The group being left is flushed first, with the material then active, before the current
        // group changes.
        newGroupProcessing();
        try
        {
            // The smoothing flag is carried from the group being left to the one entered,
            // overriding whatever that group held before.
            bool bSmooth = currentGroup != null ? currentGroup.isSmooth() : false;

            // Only a single name selects or creates a group; "g" alone or "g a b" falls back to
            // "default".
            if (pointInfoToRead.Count == 1)
            {
                returnedValue = groups != null
                    ? groups.ContainsKey(pointInfoToRead[0])
                        ? groups[pointInfoToRead[0]]
                        : null
                    : null;
                if (returnedValue == null)
                {
                    returnedValue = new RvIndexedGroup(pointInfoToRead[0]);
                    if (groups != null)
                        groups.Add(returnedValue.getName(), returnedValue);
                }
            }
            else
            {
                returnedValue = groups["default"];
            }

            returnedValue.setSmooth(bSmooth);
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseLineGroup");
        }

        return returnedValue;
    }

    // parseSmoothingGroup
    public void parseSmoothingGroup(List<string> pointInfoToRead)
    {
        try
        {
            if (pointInfoToRead.Count == 1)
            {
                // Any value other than "off" turns smoothing on, e.g. "s 1"; zero or several
                // values throw FormatException.
                m_currentGroup.setSmooth(!"off".Equals(pointInfoToRead[0]));
            }
            else
            {
                throw new FormatException("Expected smoothing Group or off at line " + m_lineIndex);
            }
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseSmoothingGroup");
        }
    }

    // parseUsemtl
    public void parseUsemtl(List<string> pointInfoToRead)
    {
        try
        {
            // A usemtl with zero or several names throws FormatException quoting the current line
            // index.
            if (pointInfoToRead.Count == 1)
            {
                // The faces drawn so far keep the material they were drawn with.
                newGroupProcessing();
                m_currentMaterial = pointInfoToRead[0];
            }
            else
            {
                throw new FormatException("Expected material name at line " + m_lineIndex);
            }
        }
        catch (IOException e)
        {
            throw new IOException("Error During ParseUsemtl");
        }
    }

    // parseLineMTLIB
    public void parseLineMTLIB(List<string> pointInfoToRead)
    {
        // Only the first name on the line is read, so "mtllib a.mtl b.mtl" loads a.mtl alone.
        string mtlPath = pointInfoToRead[0];
        long mtlIndex = 0;
        
        // The library is looked up next to the mesh file.
        mtlPath = Path.Combine(m_rootPath, mtlPath);
        // Path.Combine returns the second part unchanged when it is absolute, so an absolute
        // library path is used as given. A missing library aborts the whole load with
        // ArgumentException.
        if (File.Exists(mtlPath))
        {
            using StreamReader mtlReader = new StreamReader(mtlPath);
            try
            {
                // The material handle is threaded through every line, starting null, so colour
                // lines before the first newmtl are dropped.
                Material material = null;
                while (mtlReader.ReadLine() is { } line)
                {
                    material = RvLoaderMTL.parseMaterialLine(line, m_appearances, material, m_materials);
                    mtlIndex++;
                }
            }
            catch (IOException e)
            {
                throw new IOException("Error During the mtl reading");
            }
        }
        else
        {
            throw new System.ArgumentException("can't find this file: " + mtlPath);
        }
    }

    public int parseObjectLine(string lineToRead)
    {
        // Uses the same whitespace split as the material reader. Any tag not listed below,
        // including "#" comments and blank lines, is ignored.
        List<string> infoToRead = new List<string>(Regex.Split(lineToRead.Trim(), @"\s+"));
        string tag = infoToRead[0];

        infoToRead.RemoveAt(0);
        if ("v".Equals(tag)) //Store the vertices of the obj
        {
            Vector3 point = parsePoint(infoToRead);
            m_vertices.Add(point);
        }
        else if ("vn".Equals(tag)) //Store the normals of the obj
        {
            Vector3 normal = parseNormal(infoToRead);
            m_normals.Add(normal);
        }
        else if ("f".Equals(tag)) //Store the faces of the obj
        {
            parseFace(infoToRead);
        }
        else if ("g".Equals(tag) || "o".Equals(tag)) //Store the group of the obj for a multi part obj
        {
            // Both "g" and "o" switch groups, so object names and group names share one namespace.
            m_currentGroup = parseLineGroup(infoToRead, m_currentGroup, m_groups);
        }
        else if ("s".Equals(tag)) //Store the smoothIndex of the obj (is unmanaged for moment)
        {
            parseSmoothingGroup(infoToRead);
        }
        else if ("usemtl".Equals(tag)) //Store the material name of the obj
        {
            parseUsemtl(infoToRead);
        }
        else if ("mtllib".Equals(tag)) //Store the material infos of the obj
        {
            parseLineMTLIB(infoToRead);
        }

        // The result is always 0.
        return 0;
    }

    #endregion
}

#endregion
