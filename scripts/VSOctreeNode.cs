/*
 * Represents one cubic cell of a point-cloud octree, holding its own points ("eigen points") as a
 * byte range in a data file, plus a fixed-size array of children. After the tree is linked with
 * setParent, setChild and setNodeLocalId, CompileInfoRecursive fills subtree counts and global ids
 * from the root down. To draw a node, FillMesh opens the node's bytes through ConstructDataStream
 * and decodes records into half-precision positions relative to a reference node, with colors.
 * Those colors may be tinted by distances read from a linked node of a parallel clash octree.
 * getHoveredPoint picks a point along a ray, and Walk, ReduceChildren and GetSmallestEmbeddingNode
 * traverse the subtree.
 */
using JetBrains.Annotations;
using Script;
using Script.Ink;
using Script.PointCloudDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Unity.Mathematics;
using UnityEngine;
using ViSuSerializing;
using Debug = UnityEngine.Debug;

public class VSOctreeNode : VSGenericOctreeNode
{
    private double m_limitGranularity = 0.001;
    private int m_depthLimit = -1;
    private int m_nodeLocalId = -1;
    private string m_nodeStringGlobalId = "";
    private long m_nodeIntegerGlobalId = -1;
    private string m_parentId = "";
    /// <summary>
    /// Node at the same place in a parallel clash octree, linked by CopyClashes; when set, FillMesh
    /// tints colors by its per-point flagDist values.
    /// </summary>
    private VSOctreeNode m_clashBrother = null;
    /// <summary>
    /// Always NB_CHILDREN slots; an empty slot is null.
    /// </summary>
    protected VSOctreeNode[] m_children = new VSOctreeNode[NB_CHILDREN];

    private Vector3 m_bbCenter;

    private long m_dataIndex = -1; // index into the global data file

    private float m_displayedGranularity;
    private double m_displaySocre;

    private byte m_activeNodes;

    private System.IO.FileInfo m_file;
    private string m_fileFormat = ".oc";

    private Vector3 pivotRealWorld = Vector3.zero;
    private RvBox m_boundingBox;
    private PointCloud m_pointCloud;
    protected long m_nbEigenPoints = 0;

    /// <summary>
    /// Byte length of this node's own records; setDataByteLength also derives the point count from
    /// it.
    /// </summary>
    private int m_dataByteLength = 0;
    /// <summary>
    /// Sum over the subtree, filled by computeTotalPoints.
    /// </summary>
    private long m_dataByteLengthRecursive = 0;

    protected long m_nbEigenAndDescendantPoints = 0;



    private VSOctreeNode m_parent;
    private string m_filePath;
    protected SimpleSpatialIndexingFormat m_format;
    private RvPointRecordMeta m_meta;
    private bool m_isSmallNode = false;
    /// <summary>
    /// Count of all nodes below this one, filled by computeTotalPoints.
    /// </summary>
    private int m_nbDescendants;

    public double getNodeGranularity()
    {
        return m_nodeGranularity;
    }

    public double getLimitGranularity()
    {
        return m_limitGranularity;
    }

    public void setLimitGranularity(double limitGranularity)
    {
        this.m_limitGranularity = limitGranularity;
    }

    public void setDepthLimit(int id)
    {
        this.m_depthLimit = id;
    }

    public void setNodeLocalId(int id)
    {
        this.m_nodeLocalId = id;
    }

    public int getNodeLocalId()
    {
        return this.m_nodeLocalId;
    }

    public string getNodeStringGlobalId()
    {
        return this.m_nodeStringGlobalId;
    }

    public long getNodeIntegerGlobalId()
    {
        return this.m_nodeIntegerGlobalId;
    }

    public void setFile(System.IO.FileInfo file)
    {
        this.m_file = file;
    }

    public System.IO.FileInfo GetFile() { return this.m_file; }

    public string getParentId()
    {
        return this.m_parentId;
    }

    public void setParentId(string id)
    {
        this.m_parentId = id;
    }

    public RvBox GetBoundingBox()
    {
        return this.m_boundingBox;
    }

    public void computeNodeID()
    {
        if (m_parent != null)
        {
            // Each level appends localId + 1 as a decimal digit. For example, root 1, then child 3
            // gives 14, and its child 0 gives 141. With local ids up to 7, a long holds these ids
            // down to 18 levels below the root.
            this.m_nodeIntegerGlobalId = m_parent.getNodeIntegerGlobalId() * 10L + this.m_nodeLocalId + 1L;
        }
        else
        {
            this.m_nodeIntegerGlobalId = 1L;
        }
    }

    public void setNbEigenPoints(long nbpoints)
    {
        this.m_nbEigenPoints = nbpoints;
    }
    public long GetNbEigenPoints()
    {
        return this.m_nbEigenPoints;
    }

    public void setDataByteLength(int dataLength)
    {
        this.m_dataByteLength = dataLength;
        // Integer division drops a trailing partial record: 1000 bytes of 16-byte records gives 62
        // points. m_format must be set first, because recordByteSize reads it.
        m_nbEigenPoints = dataLength / recordByteSize();
    }

    public int GetDataByteLength()
    {
        return this.m_dataByteLength;
    }

    public long getNbEigenAndDescendantPoints()
    {
        return this.m_nbEigenAndDescendantPoints;
    }

    public VSOctreeNode[] GetChildren()
    {
        return this.m_children;
    }

    public IEnumerable<VSOctreeNode> GetNonNullChildren() =>
        m_children.Where(c => c != null);

    public VSOctreeNode GetChild(int i)
    {
        return this.m_children[i];
    }

    public void setChild(int index, VSOctreeNode child)
    {
        this.m_children[index] = child;
    }
    public VSOctreeNode getParent()
    {
        return this.m_parent;
    }

    public void setParent(VSOctreeNode parent)
    {
        this.m_parent = parent;
        // Depth is copied from the parent when the link is made, so a parent must have its own
        // parent set before its children are attached.
        if (null != parent)
            m_depth = parent.GetDepth()+1;
        else
            m_depth = 0;
    }

    public void setFilePath(string path) {
        m_filePath = path;
    }

    public bool setDataIndex(long dataIndex)
    {
        // A negative index leaves the node with no data location (-1) and returns false so the
        // caller can reject the header.
        if (dataIndex < 0)
        {
            this.m_dataIndex = -1;
            Debug.LogError("Negative byte index specified for projectNode " + getNodeStringGlobalId() + " Is the octree header corrupt?");
            return false;
        }
        else
        {
            this.m_dataIndex = dataIndex;
            return true;
        }
    }

    public long getDataIndex()
    {
        return this.m_dataIndex;
    }

    public void setFormat(SimpleSpatialIndexingFormat format)
    {
        this.m_format = format;
    }
    public SimpleSpatialIndexingFormat getFormat()
    {
        return m_format;
    }

    public RvPointRecordMeta getMeta()
    {
        return m_meta;
    }

    /// <summary>
    /// Requires setFormat to have been called.
    /// </summary>
    public int recordByteSize() {
        return m_format.recordByteSize();
    }

    public void setFileFormat(string format)
    {
        this.m_fileFormat = format;
    }

    /// <summary>
    /// Picking radius grows by this much per unit of distance along the ray; used by
    /// getHoveredPoint.
    /// </summary>
    private static double pointPickingInfluenceAt1meterDistance = .01;
    private static float depthScoreCoeff = 1000f;
    private static float distScoreCoeff = 100f;
    private static float dotScoreCoeff = 1f;

    /// <summary>
    /// Equals the largest unsigned 16-bit value.
    /// </summary>
    public static long MESH_VERTEX_LIMIT = 65535;

    public VSOctreeNode(VSOctree octree, RvBox BB) : base(octree)
    {
        this.m_boundingBox = BB;
        Vector3 bbCenter = GetBoundingBox().center();
        this.m_bbCenter = new Vector3(bbCenter.x, bbCenter.y, bbCenter.z);
        // Granularity is the cell size: the box side divided by the grid resolution.
        m_nodeGranularity = m_boundingBox.size() / getGridSize();
        m_displayedGranularity = (float)m_nodeGranularity;
    }

    public Vector3 getBoundingBoxCenter3f()
    {
        return m_bbCenter;
    }

    public RvBox getBoundingBoxOctreeOfChild(int childIndex)
    {
        return VSOctree.getBoundingBoxOctree_Next(childIndex, m_boundingBox);
    }

    private static readonly Color[] colors = {
        Color.white,
        Color.red,
        Color.blue,
        Color.cyan,
        Color.green,
        Color.magenta,
        Color.grey,
        Color.yellow
    };

    public void computeNodeStringID()
    {
        if (this.m_parent != null)
        {
            // String ids concatenate local ids: root 0 gives "0", child 3 gives "03", grandchild 5
            // gives "035". Parsing "035" then yields 35, since the leading zero carries no value.
            this.m_nodeStringGlobalId = this.m_parent.getNodeStringGlobalId() + this.m_nodeLocalId;
        }
        else
        {
            this.m_nodeStringGlobalId = this.m_nodeLocalId.ToString();
        }
        this.m_nodeIntegerGlobalId = long.Parse(this.m_nodeStringGlobalId);
    }

    public void setIsSmallNode(bool b) {
        m_isSmallNode = b;
    }

    private void computeTotalPoints() {
        // Post-order: each child totals its own subtree first. totalChildren adds each child plus
        // its descendants, so a node with one leaf child and one child that has 3 descendants gets
        // 1 + (1 + 3) = 5.
        long totalpoints = m_nbEigenPoints;
        long totalCustomDataBytes = m_dataByteLength;
        int totalChildren = 0;
        foreach (var child in this.m_children)
        {
            if (child != null)
            {
                child.computeTotalPoints();
                totalpoints += child.getNbEigenAndDescendantPoints();
                totalCustomDataBytes += child.GetDataByteLengthRecursive();
                totalChildren += child.GetNbDescendants() + 1;
            }
        }

        m_nbDescendants = totalChildren;
        this.m_dataByteLengthRecursive = totalCustomDataBytes;
        this.m_nbEigenAndDescendantPoints = totalpoints;
    }

    internal long GetDataByteLengthRecursive()
    {
        return m_dataByteLengthRecursive;
    }
    internal int GetNbDescendants() {
        return m_nbDescendants;
    }

    /**
     * compute total points , depth, nodes informations like node string is and node integer
     * id
     */
    public void CompileInfoRecursive()
    {
        // The computeTotalPoints call inside CompileInfo already covers the whole subtree. This
        // node's ids must be set before recursing, because each child builds its ids from its
        // parent's.
        CompileInfo();

        foreach (var child in m_children)
        {
            child?.CompileInfoRecursive();
        }
    }

    private void CompileInfo()
    {
        computeTotalPoints();

        if (this.m_parent == null)
        {
            // The root gets integer id 1 and string id "0" whatever its local id is. Children
            // follow the same schemes as computeNodeID and computeNodeStringID, but with no parse.
            this.m_nodeIntegerGlobalId = 1L;
            this.m_nodeStringGlobalId = "0"; // la racine a node string id "0"
        }
        else
        {
            this.m_nodeIntegerGlobalId = ((m_parent.getNodeIntegerGlobalId() * 10) + (this.m_nodeLocalId + 1));
            this.m_nodeStringGlobalId = (this.m_parent.getNodeStringGlobalId() + (this.m_nodeLocalId));
        }
    }

    public bool IsLeaf()
    {
        // The children array is always allocated with NB_CHILDREN entries, so a leaf is a node
        // whose entries are all empty.
        return !GetNonNullChildren().Any();
    }

    /// <summary>
    /// For depths up to endDepthOfTopConcat, all nodes share one file named by the first character
    /// of the id, with "_concat" unless the method is NO. VERTICALLY rounds depth down to a step
    /// boundary and keeps that prefix: end 2, step 3, depth 7, id "01234567" gives (7-2)/3=1, then
    /// 3, then 5, so "012345_concat". HORIZONTALLY rounds the id digit just below the top concat
    /// down to a step multiple: end 2, step 4, id "0126..." gives "0124_concat". Any other method
    /// value returns "".
    /// </summary>
    public static string FindConcatenateFileName(int depth, string nodeStringGlobalId,
                                                        ConcatenationMethodType concatenationMethodType, int endDepthOfTopConcat, int concatanationStep, bool isSmallNode)
        {
            string fileName = "";
            if (depth <= endDepthOfTopConcat)
            {
                fileName += nodeStringGlobalId[0];
                if(concatenationMethodType != ConcatenationMethodType.NO)
                    fileName += "_concat";
            }
            else if (concatenationMethodType == ConcatenationMethodType.NO)
            {
                fileName = isSmallNode ? "smallNodes" : nodeStringGlobalId;
            }
            // concaténation des noeuds verticalement
            else if (ConcatenationMethodType.VERTICALLY == concatenationMethodType)
            {
                int evenDepth = (depth - endDepthOfTopConcat) / concatanationStep;
                evenDepth *= concatanationStep;
                evenDepth += endDepthOfTopConcat;

                fileName = nodeStringGlobalId.Substring(0, evenDepth + 1) + "_concat";
            }
            // concaténation des noeuds horizontalement
            else if (ConcatenationMethodType.HORIZONTALLY == concatenationMethodType)
            {
                int nLocalId = int.Parse(nodeStringGlobalId.Substring(endDepthOfTopConcat + 1, 1));
                nLocalId = nLocalId / concatanationStep;
                nLocalId = nLocalId * concatanationStep;

                fileName = nodeStringGlobalId.Substring(0, endDepthOfTopConcat + 1);
                fileName += nLocalId + "_concat";
            }

            return fileName;
        }

    public void DrawBoundingBox()
    {
        // Colors cycle by depth, so depth 9 uses colors[1], red.
        Color boundingBoxColor = GetBoundingBoxColor(GetDepth());
        DrawBoundingBox(boundingBoxColor);
    }

    public void DrawBoundingBox(Color boundingBoxColor)
    {
        GetBoundingBox().DrawBox(boundingBoxColor);
    }

    private static Color GetBoundingBoxColor(int depth)
    {
        return colors[depth % colors.Length];
    }

    public void clearRAM()
    {
    }

    /// <summary>
    /// Colors packed as 0xRRGGBB ints.
    /// </summary>
    private static readonly int RED_INT = 0xFF0000;
    private static readonly int GREEN_INT = 0x00FF00;
    private static readonly int BLUE_INT = 0x0000FF;

    /// <summary>
    /// Reads the flagDist of every record of this node once, into an array indexed by record order.
    /// It returns a closure that recolors a record by that index. It returns a no-op when the node
    /// has no points or a record fails to read.
    /// </summary>
    private System.Action<IRvMutableSpatialIndexingRecord, int> CreateColorTransform()
    {
        System.Action<IRvMutableSpatialIndexingRecord, int> noop = delegate (IRvMutableSpatialIndexingRecord rec, int i) { };
        if (this.m_nbEigenPoints == 0)
        {
            return noop;
        }

        // extraitction du champ flagDist

        float[] distances = new float[GetNbEigenPoints()];
        IRvMutableSpatialIndexingRecord with = new SimpleMutableSpatialIndexingRecord.DefaultMutableSpatialIndexingRecord();
        using (Stream stream = ConstructDataStream())
        {
            for (int i = 0; i < GetNbEigenPoints(); i++)
            {
                BinaryReaderFromJava reader = RvUtil.WrapToJavaBinaryReader(stream);

                if (!m_format.readRecord(reader, with))
                {
                    Debug.LogErrorFormat("couldn't read clashes for node {0} : data misaligned", Array.Empty<object>());
                    return noop;
                }

                distances[i] = with.GetFlagDist();
            }
        }


        return (rec, i) =>
        {
            float clashDistance = distances[i];
            // A distance of 1 or more gives pure red. A distance between 0 and 1 blends the
            // current color toward red: 0.25 on white gives (1, 0.75, 0.75). A distance of 0 or
            // less leaves the color as it is.
            if (clashDistance >= 1f)
            {
                rec.setColorRGB(RED_INT);
            }
            else if (clashDistance > 0f)
            {
                Color c = Color.Lerp(ExtendingColor.ToUnity(RvColorHelper.IntToRgb(rec.getColor())), Color.red, clashDistance);
                rec.setColorRGB(RvColorHelper.RgbToInt(ExtendingColor.ToSystem(c)));
            }
        };
    }

    /// <summary>
    /// Legacy-format nodes rebuild their file path from the concatenation naming under m_filePath
    /// with m_fileFormat (".oc" by default). Other formats use the file given to setFile. The
    /// returned stream spans GetDataByteLength bytes from m_dataIndex, and callers dispose it.
    /// </summary>
    private Stream ConstructDataStream()
    {
        System.IO.FileInfo file = this.GetFile();

        if (m_format.GetType() ==
            typeof(RvSpatialIndexingPointFormats.LEGACY))
        {
            string concatFileName = FindConcatenateFileName(m_depth,
                m_nodeStringGlobalId, GetConcatenationMethodType(), m_endDepthOfTopConcat, m_concatanationStep, m_isSmallNode);
            file = new FileInfo(Path.Combine(m_filePath,
                concatFileName +
                m_fileFormat));
        }
        else
        {
            file = this.GetFile();
        }


        return VSOctree.GetRAF(file, m_dataIndex, GetDataByteLength());
    }

    public double roundDistanceFrom_raw(double x, double y, double z)
    {
        Vector3 nodeBBCenter = m_boundingBox.center();

        // calcul de la  distance entre le centre de la sphère et le node
        double d = RvUtilGeom.Distance(nodeBBCenter.x, nodeBBCenter.y, nodeBBCenter.z, x, y, z);

        // Uses only the X side and assumes a cube. Its circumscribed sphere has radius half-side
        // times sqrt 3: side 2 gives about 1.732, so a point 5 from the center returns about
        // 3.268, and any point inside the sphere returns 0.
        double r = 0.5 * m_boundingBox.LengthX();

        double boundingSphereRadius =RvUtilGeom.SQRT3 * r;
        return System.Math.Max(d - boundingSphereRadius, 0);
    }

    /// <summary>
    /// Expects mesh positions relative to this node, as FillMesh writes them when this node is its
    /// own reference: scaling by the side and adding the center gives world points. Returns
    /// negativeInfinity when no point qualifies.
    /// </summary>
    public Vector3 getHoveredPoint(Vector3 origin, Vector3 direction, double maxDistance, double planarDistanceThreshold, int granularity, NodeCreationData mesh)
    {
        if (mesh == null) return Vector3.negativeInfinity;

        Vector3 pointFound = Vector3.negativeInfinity;
        double closestPointDistance = double.MaxValue;

        double distanceMinWithinMaxDistance = planarDistanceThreshold*planarDistanceThreshold;
        int granularityIndice = 0;

        Vector3 center = m_boundingBox.center();
        double minMag = double.MaxValue;
        var pts = mesh.pts;
        float selfLen = (float) GetBoundingBox().LengthX();

        foreach (var vert in pts)
        {
            Vector3 local = (Vector3)(selfLen * new float3(vert.xyz));
            // Tests only every granularity-th point, so granularity must be positive; 1 tests all.
            if (granularityIndice % granularity == 0)
            {
                double dX = local.x + center.x - origin.x;
                double dY = local.y + center.y - origin.y;
                double dZ = local.z + center.z - origin.z;

                // Projection of the point onto the ray direction. The subtraction that follows
                // gives the squared distance from the ray only when direction is unit length.
                // Points behind the origin are ignored.
                double prodScalairInLine = dX * direction.x + dY * direction.y + dZ * direction.z;
                if (prodScalairInLine > 0)
                {
                    double squaredMagnitude = dX * dX + dY * dY + dZ * dZ - prodScalairInLine * prodScalairInLine;

                    // The tolerance widens with distance: at 10 units, half the radius is 0.05.
                    // With a threshold of 0.02, a point there passes when its squared distance
                    // from the ray is under 0.0029. Among passing points, the one nearest along
                    // the ray is kept.
                    double approximateRadius = pointPickingInfluenceAt1meterDistance * prodScalairInLine;
                    double halfRadius = .5 * approximateRadius;
                    if (squaredMagnitude < minMag * minMag)
                    {
                        minMag = Math.Sqrt(squaredMagnitude);
                    }

                    if (squaredMagnitude - halfRadius * halfRadius < distanceMinWithinMaxDistance &&
                        prodScalairInLine < closestPointDistance)
                    {
                        pointFound = new Vector3(local.x + center.x,
                                                 local.y + center.y,
                                                 local.z + center.z);
                        closestPointDistance = prodScalairInLine;
                    }
                }
            }
            granularityIndice++;
        }

        return pointFound;
    }

    /**
     * pour tous les descendants de ce node, applique la callback
     *
     * @param func callback
     */
    public void Walk(Func<VSOctreeNode,bool> func)
    {
        // Pre-order traversal; returning false skips that node's subtree.
        if (func(this))
        {
            foreach (var child in m_children)
            {
                child?.Walk(func);
            }
        }
    }
    /// <summary>
    /// Post-order. A node the filter rejects returns -1 and its subtree is skipped, so a rejected
    /// child adds -1 + 1 = 0 to its parent's count. Each passing node gets reduceFunc with the
    /// number of passing descendants reached: two passing leaf children give 2.
    /// </summary>
    public int ReduceChildren(Func<VSOctreeNode,bool> filterFunc, Action<VSOctreeNode, int> reduceFunc)
    {
        if (filterFunc(this))
        {
            int descendantsRemoved = 0;
            foreach (var child in m_children)
            {
                if (child != null)
                {
                    descendantsRemoved += child.ReduceChildren(filterFunc, reduceFunc)+1;
                }
            }
            reduceFunc(this, descendantsRemoved);
            return descendantsRemoved;
        }

        return -1;
    }

    // for clash
    public void CopyClashes(VSOctreeNode clashNode, bool bRecurse)
    {
        // Pairs child slots by index. A child with no counterpart is logged and left unlinked
        // along with its subtree. Extra children in the clash tree are ignored. clashNode must be
        // non-null when recursing.
        this.m_clashBrother = clashNode;
        if (bRecurse)
        {
            for (int i = 0; i < NB_CHILDREN; i++)
            {
                VSOctreeNode childNode = this.GetChild(i);
                VSOctreeNode clashChildNode = clashNode.GetChild(i);
                if (childNode != null)
                {
                    if (null == clashChildNode)
                    {

                        Debug.LogErrorFormat("There was a problem linking the clash octree : not the same structure at {0} ",
                            childNode.getNodeStringGlobalId());
                    }
                    else
                    {
                        childNode.CopyClashes(clashChildNode, bRecurse);
                    }
                }
            }
        }
    }

    private static readonly System.Predicate<IRvSpatialIndexingRecord> ALWAYS_TRUE = (record) => true;

    internal struct Vert
    {
        /// <summary>
        /// half3 plus one half of padding makes 8 bytes.
        /// </summary>
        internal half3 pos;
        half padding;
    }

    /// <summary>
    /// Writes this node's points into d from startIndex and returns the next free slot. Only
    /// OCTREE_V1 is read; any other format throws inside the try, is logged, and returns
    /// startIndex.
    /// </summary>
    internal int FillMesh(
        NodeCreationData d, int startIndex, [NotNull] VSOctreeNode reference, System.Predicate<IRvSpatialIndexingRecord> filterFunc = null)
    {
        int nbEigenPoints = (int) GetNbEigenPoints();
        int actualReadPoints = 0;

        using (Stream stream = ConstructDataStream())
        {

            try
            {
                if (!(getFormat() is RvSpatialIndexingPointFormats.OCTREE_V1 format))
                    throw new Exception("Unsupported format") ;

                BinaryReaderFromJava reader = RvUtil.WrapToJavaBinaryReader(stream);
                IRvMutableSpatialIndexingRecord m = SimpleMutableSpatialIndexingRecord.createDefault();
                IRvSpatialIndexingRecord record = m;

                System.Func<IRvMutableSpatialIndexingRecord, bool> readFunc = format.CompileReader(reader, this);
                var pts = d.pts;
                var cols = d.colors;
                float selfLen = (float) GetBoundingBox().LengthX();
                Vector3 selfbbCenter = m_bbCenter;
                float refLen = (float) reference.GetBoundingBox().LengthX();
                Vector3 refBbCenter = reference.GetBoundingBox().center();

                // Record coordinates are in node units, so they are rescaled into the reference
                // node's frame. Self center (1,0,0), side 1, reference center 0, side 4 and a
                // record at (0.5,0,0) gives 1.5/4 = 0.375. w is set to 1.
                System.Action<int, Vector3> move = (i, vec) =>
                {
                    Vector3 relativePos = (selfbbCenter + selfLen * vec - refBbCenter) / refLen;

                    half3 pos = new half3((float3)relativePos);
                    pts[i] = new half4(pos.x, pos.y, pos.z, new half(1f));
                };

                IRvMutableSpatialIndexingRecord filterRecord = SimpleMutableSpatialIndexingRecord.createDefault();
                // Null when no clash node is linked, so no tint is applied.
                System.Action<IRvMutableSpatialIndexingRecord, int> clashColor = m_clashBrother?.CreateColorTransform();

                for (int eigenPointIndex = 0; eigenPointIndex < nbEigenPoints; eigenPointIndex++)
                {
                    int realizedIndex = startIndex + actualReadPoints;
                    if (!readFunc(m))
                    {
                        // On a short read, this returns the next free slot: startIndex plus the
                        // points kept.
                        return realizedIndex;
                    }

                    // filter spatiaux pour les subsets et crop du niveau supérieur
                    var coords = (float) m_boundingBox.LengthX() * record.getCoords() + m_boundingBox.center();
                    filterRecord.setCoord(coords);
                    if (filterFunc != null && ! filterFunc(filterRecord)) continue;

                    // Indexed by record position, counting filtered records too, because the clash
                    // array holds every record. The two nodes must list their points in the same
                    // order.
                    clashColor?.Invoke(m, eigenPointIndex);
                    // Read after the tint so the clash color is the one stored.
                    RvUtil.getColorUnity(record, out var c);

                    move(realizedIndex, record.getCoords());
                    cols[realizedIndex] = c;

                    actualReadPoints++;
                }
            }
            catch (Exception e)
            {
                // Any failure (format, read, index) is logged, and the points written so far are
                // still counted.
                Debug.LogError(e);
            }


            return startIndex+actualReadPoints;
        }
    }

    public bool IsToDisplayGPU()
    {
        return false;
    }

    public float GetNodeHalfSideLength()
    {
        return GetBoundingBox().size() / 2;
    }

    /// <summary>
    /// An invalid box returns startNode. Otherwise the walk descends only into nodes whose box
    /// contains bb and keeps the last such node visited, falling back to startNode when none
    /// contains it.
    /// </summary>
    public static VSOctreeNode GetSmallestEmbeddingNode(RvBox bb, VSOctreeNode startNode) {
        if (!bb.isValid())
        {
           return startNode;
        }
        VSOctreeNode smallestEmbeddingNode = null;
        startNode.Walk(node =>
        {
            if (node.GetBoundingBox().Contains(bb))
            {
                smallestEmbeddingNode = node;
                return true;
            }
            return false;
        });
        return smallestEmbeddingNode ?? startNode;

    }

    private const float RATIO_TO_DISPLAY_GPU = 1.2f;


}
