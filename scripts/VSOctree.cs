/*
 * Loads a point-cloud octree's node hierarchy from a folder on disk and serves the byte reads for
 * its nodes. buildOctreeFromFolder picks a loader from the index or header file it finds: a text
 * "_index.oct" file parsed line by line, a legacy text header with flat ".oc" node files plus a
 * smallNodes list, or an OCTREE_V1 header walked by the RvOctreeVisitor. Each loader builds
 * VSOctreeNode objects whose boxes come from splitting the root box by child index, links each
 * node to its parent, then calls CompileInfoRecursive on the root. Node bytes come either from a
 * static, lock-guarded cache of read-only memory-mapped files shared by every instance (SIZE_LIMIT
 * concatenation) or from RvIOHelper, and ReleaseAllResources disposes that shared cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using UnityEngine;

using System.Diagnostics;

using Debug = UnityEngine.Debug;
using UnityEngine.Profiling;
using Script.General.Managers;

/// <summary>
/// Per-instance state is the index settings (depth limit, grid size, record formats, concatenation
/// type, child-box function) and the root node; the memory-mapped file cache and the creation
/// counter are static and shared by all instances.
/// </summary>
public class VSOctree
{

    /// <summary>
    /// Public and writable, this value is read when each instance initialises m_gridSize and as the
    /// grid-size fallback of the legacy header loader.
    /// </summary>
    public static int DEFAULT_GRID_SIZE = 128;

    /// <summary>
    /// Filled only by initFromLoadInfo from the visitor's metadata set.
    /// </summary>
    protected RvMetadataSet m_metadata;
    /// <summary>
    /// Set by initRoot or by the "_index.oct" loader, and cleared by ReleaseAllResources; GetRoot,
    /// Walk and getOctreeBoundingBox dereference it.
    /// </summary>
    private VSOctreeNode m_root;

    /// <summary>
    /// Incremented atomically in the constructor, so the first instance gets id 1, the second id 2,
    /// and so on.
    /// </summary>
    private static int totalCreated = 0;
    /// <summary>
    /// Used only to tag the log line written when this instance closes a mapped file.
    /// </summary>
    private int m_id;

    //=============================================================
    //INFORMATION DU FICHIER INDEX
    //=============================================================
    protected long m_nbProjectPoints = 0;
    public int DepthMax { get; private set; } = -1;
    private int m_gridSize = DEFAULT_GRID_SIZE;
    /// <summary>
    /// Replaced by initFromLoadInfo with the visitor's ranged meta.
    /// </summary>
    protected RvPointRecordMeta m_rangedMeta = new RvPointRecordMeta(-1);

    /// <summary>
    /// One format per depth, 0 to DepthMax; getMeta indexes it directly, so it throws while this is
    /// null or when the depth is outside that range.
    /// </summary>
    protected IRvSpatialIndexingFormat[] m_flatRecordFormats = null;
    protected IRvSpatialIndexingGroupFormat m_groupFormat = null;
    

    private string m_fileFormat = ".oc";
    /// <summary>
    /// Bytes per point record, used to turn a node's byte length into a point count; the
    /// "_index.oct" loader recomputes it from the format name it reads.
    /// </summary>
    private int m_ptSsizeOfFormat = RvSpatialIndexingRecord_legacy.recordSize(".oc");

    /// <summary>
    /// Both stay -1 unless read from "_index.oct" or set through the setter; the index loader
    /// copies them onto every node it creates.
    /// </summary>
    private int m_endDepthOfTopConcat = -1;
    private int m_concatanationStep = -1;
    private VSGenericOctreeNode.ConcatenationMethodType m_concatenationMethodType =
        VSGenericOctreeNode.ConcatenationMethodType.HORIZONTALLY;

    public delegate RvBox getBoundingBoxOctreeMethod(int childIndex, RvBox BB);
    /// <summary>
    /// Child-box function used by getBoundingBoxOctree_recursive; setConcatenationMethodType swaps
    /// it, so the box of a child index depends on the concatenation type in force.
    /// </summary>
    public getBoundingBoxOctreeMethod getBoundingBoxOctree = getBoundingBoxOctree_Old;


    //=============================================================
    //FIN DU FICHIER INDEX
    //=============================================================


    //=============================================================
    //Etat
    //=============================================================
    private bool m_isOctreeReady = false;
    //=============================================================
    //Fin Etat
    //=============================================================

    //=============================================================
    //RAF 
    //=============================================================
    private static Dictionary<string, MemoryMappedFile> m_fileRAFMap = new Dictionary<string, MemoryMappedFile>();
    /// <summary>
    /// Compares whole file names, extension included; the legacy loader expects the first sorted
    /// file to be 0.oc and each later node file to follow its ancestors.
    /// </summary>
    private static IComparer<FileInfo> nodePathComparator =
        Comparer<FileInfo>.Create((a, b) => { return a.Name.CompareTo(b.Name); });

    //=============================================================
    //Fin RAF
    //=============================================================

    private static int X_BIT_POSITION = 0;
    /// <summary>
    /// Child index bits: bit 0 chooses the X half, bit 1 the Y half, bit 2 the Z half.
    /// </summary>
    private static int Y_BIT_POSITION = 1;
    private static int Z_BIT_POSITION = 2;

    public static int BIGX_BIT = 1 << X_BIT_POSITION;
    public static int BIGY_BIT = 1 << Y_BIT_POSITION;
    public static int BIGZ_BIT = 1 << Z_BIT_POSITION;

    /// <summary>
    /// These shift 0, so each is 0 and OR-ing them adds nothing; they only name the low half of an
    /// axis.
    /// </summary>
    public static int SMALLX_BIT = 0 << X_BIT_POSITION;
    public static int SMALLY_BIT = 0 << Y_BIT_POSITION;
    public static int SMALLZ_BIT = 0 << Z_BIT_POSITION;

    /// <summary>
    /// Octant codes built from the bits above, e.g. BOTTOM_LEFT_FRONT is 0, TOP_RIGHT_FRONT is 4|1
    /// = 5 and TOP_RIGHT_REAR is 4|1|2 = 7; this layout matches the bit tests of
    /// getBoundingBoxOctree_Next, not the case order of getBoundingBoxOctree_Old.
    /// </summary>
    public static int BOTTOM_LEFT_FRONT = SMALLZ_BIT | SMALLX_BIT | SMALLY_BIT;
    public static int TOP_LEFT_FRONT = BIGZ_BIT | SMALLX_BIT | SMALLY_BIT;
    public static int BOTTOM_RIGHT_FRONT = SMALLZ_BIT | BIGX_BIT | SMALLY_BIT;
    public static int TOP_RIGHT_FRONT = BIGZ_BIT | BIGX_BIT | SMALLY_BIT;
    public static int BOTTOM_LEFT_REAR = SMALLZ_BIT | SMALLX_BIT | BIGY_BIT;
    public static int TOP_LEFT_REAR = BIGZ_BIT | SMALLX_BIT | BIGY_BIT;
    public static int BOTTOM_RIGHT_REAR = SMALLZ_BIT | BIGX_BIT | BIGY_BIT;
    public static int TOP_RIGHT_REAR = BIGZ_BIT | BIGX_BIT | BIGY_BIT;


    public RvMetadataSet getMetadata() => this.m_metadata;

    public VSOctreeNode GetRoot() => this.m_root;

    public long getNbProjectPoints() => this.m_nbProjectPoints;

    public int getGridSize() => this.m_gridSize;

    /// <summary>
    /// Throws when the per-depth formats are not built yet or iDepth is outside 0..DepthMax.
    /// </summary>
    public RvPointRecordMeta getMeta(int iDepth) => m_flatRecordFormats[iDepth].getMeta();

    public RvPointRecordMeta getRangedMeta() => this.m_rangedMeta;

    public IRvSpatialIndexingGroupFormat getGroupFormat() => this.m_groupFormat;



    public string getFileFormat() => this.m_fileFormat;
    public int getPointSizeOfFileFormat() => this.m_ptSsizeOfFormat;


    /// <summary>
    /// Builds one format per depth from 0 to maxDepth, so maxDepth 3 gives 4 entries; a LEGACY type
    /// parameter yields a fresh LEGACY at every depth and ignores the per-depth meta, while any
    /// other type yields OCTREE_V1 carrying that depth's meta.
    /// </summary>
    public static IRvSpatialIndexingFormat[] flattenRecordMeta<C>(RvPointRecordMeta rangedMeta, int maxDepth)
        where C : IRvSpatialIndexingFormat
    {
        // True for any negative maxDepth, and also for int.MaxValue because maxDepth + 1 wraps to
        // a negative value; both cases log and return an empty array.
        if (maxDepth + 1 <= 0)
        {
            Debug.LogError(maxDepth.ToString() + " is an invalid max depth for octree.");
            return new RvSpatialIndexingPointFormats.OCTREE_V1[0];
        }

        IRvSpatialIndexingFormat[] formats = new IRvSpatialIndexingFormat[maxDepth + 1];

        for (int i = 0; i <= maxDepth; i++)
        {
            RvPointRecordMeta meta = new RvPointRecordMeta(i, rangedMeta);
            if (typeof(C) == typeof(RvSpatialIndexingPointFormats.LEGACY))
            {
                formats[i] = new RvSpatialIndexingPointFormats.LEGACY();
            }
            else
            {
                formats[i] = new RvSpatialIndexingPointFormats.OCTREE_V1(meta);
            }
        }
        return formats;
    }

    /// <summary>
    /// Uses DepthMax, so it must run after the depth is known; with DepthMax still -1 it logs an
    /// error and stores an empty array.
    /// </summary>
    public void flattenRecordMeta<C>(RvPointRecordMeta rangedMeta)
        where C : IRvSpatialIndexingFormat
    {
        m_flatRecordFormats = flattenRecordMeta<C>(rangedMeta, this.DepthMax);
    }


    public int getEndDepthOfTopConcat() => m_endDepthOfTopConcat;

    public void setConcatanationStep(int concatanationStep) => m_concatanationStep = concatanationStep;

    public int getConcatanationStep() => m_concatanationStep;

    /// <summary>
    /// Also picks the child-box function: HORIZONTALLY selects getBoundingBoxOctree_Next, and every
    /// other type, UNDEFINED included, selects getBoundingBoxOctree_Old.
    /// </summary>
    public void setConcatenationMethodType(VSGenericOctreeNode.ConcatenationMethodType concatenationMethodType)
    {
        m_concatenationMethodType = concatenationMethodType;
        if (VSGenericOctreeNode.ConcatenationMethodType.HORIZONTALLY == concatenationMethodType)
        {
            getBoundingBoxOctree = getBoundingBoxOctree_Next;
        }
        else 
        {  
            getBoundingBoxOctree = getBoundingBoxOctree_Old;
        }
    }

    public VSGenericOctreeNode.ConcatenationMethodType getConcatenationMethodType() => this.m_concatenationMethodType;

    /// <summary>
    /// Throws NullReferenceException before a root exists or after ReleaseAllResources.
    /// </summary>
    public RvBox getOctreeBoundingBox() => this.m_root.GetBoundingBox();

    private PointCloudManager m_vSPointCloudManager;

    public PointCloudManager GetVSPointCloudManager() => this.m_vSPointCloudManager;

    public void SetVSPointCloudManager(PointCloudManager vSPointCloudManager) => this.m_vSPointCloudManager = vSPointCloudManager;

    #region VSOctree_Load
    public VSOctree()
    {
        // Interlocked.Add returns the incremented value, so ids stay distinct when instances are
        // created on several threads.
        this.m_id = Interlocked.Add(ref totalCreated, 1);
    }

    /**
     *  buildOctreeFromFolder
     *  
     *  Renvoi l'octree associé au dossier, suivant le format trouvé.
     */
    public static VSOctree buildOctreeFromFolder(RvOctreeVisitor octreeVisitor)
    {
        // Checks in a fixed order: "_index.oct" first, then the legacy group format's header, then
        // the OCTREEV1 header; the first file found decides the loader, and a folder with none of
        // them throws ArgumentException.
        string folderPath = octreeVisitor.m_topFolder;


        if (new FileInfo(Path.Combine(folderPath, "_index.oct")).Exists)
        {
            octreeVisitor.setMainFile(new FileInfo(Path.Combine(folderPath, "_index.oct")));
            octreeVisitor.setGroupFormat(new Legacy_RvSpatialIndexingPointGroupFormat());
            
            VSOctree octree = octreeVisitor.getNewInstance();
            if (octree == null)
                return null;

            else
            {
                // A limit of -1 makes the index-file loader keep nodes at every depth; the bool
                // result of that loader is not checked and the octree is returned either way.
                octreeVisitor.m_iLimitDepth = -1;
                octree.buildOctreeFromOctreeIndexationFile(octreeVisitor);
                return octree;
            }
        }

        // Two passes, legacy header on pass 0 and OCTREEV1 header on pass 1, so a folder holding
        // both headers is loaded as legacy.
        for (int i = 0; i < 2; i++)
        {
            RvSpatialIndexingPointGroupFormat format = null;
            if (i == 0)
            {
                format = new Legacy_RvSpatialIndexingPointGroupFormat();
            }
            else
            {                
                format = new OCTREEV1_RvSpatialIndexingPointGroupFormat();
            }

            FileInfo file = new FileInfo(Path.Combine(folderPath, format.GetMainHeaderFileName()));
            if (file.Exists)
            {
                // The node-index loaders start from a limit depth of 0.
                octreeVisitor.m_iLimitDepth = 0;
                octreeVisitor.setMainFile(file);
                octreeVisitor.setGroupFormat(format);
                return BuildOctreeFromNodeIndex(octreeVisitor);

            }
        }
        throw new ArgumentException("can't build octree from folder: " + (folderPath)
            + ", doesn't contain a recognizeable header/index file format.");
    }

    //from Node Index :
    public static VSOctree BuildOctreeFromNodeIndex(RvOctreeVisitor octreeVisitor)
    {
        // Dispatches on the visitor's group format: OCTREEV1 lets the visitor open and walk the
        // main file, Msl_Parser is refused, and the legacy format parses a text header here before
        // handing off to the flat-folder loader.
        RvBox BB = null;

        if (!octreeVisitor.getMainFile().Exists)
        {
            Debug.LogError("error : no index file in the octree at Path : " + octreeVisitor.getMainFile().FullName);
            return null;
        }
        octreeVisitor.m_curFile = octreeVisitor.getMainFile();
        // Cleared so that the V1 branch returns only an octree attached during this call;
        // buildOctreeFromV1 also refuses to run while one is attached.
        octreeVisitor.m_octree = null;
        IRvSpatialIndexingGroupFormat format = octreeVisitor.getGroupFormat();

        if (format.GetType() == typeof(OCTREEV1_RvSpatialIndexingPointGroupFormat))
        {
            try
            {
                octreeVisitor.m_iMaxFilesNeeded = 0;
                if (!octreeVisitor.openFile(0))
                {
                    Debug.LogError("error reading octree: " + octreeVisitor.getMainFile().FullName);
                }
            }
            catch (IOException e)
            {
                Debug.LogError(e);
            }

            // The visitor's octree is returned even after a logged open failure, and is null when
            // opening never attached one.
            return octreeVisitor.m_octree;
        }
        else if (format.GetType() == typeof(Msl_Parser))
        {
            throw new NotImplementedException("This is an octreebuilder. use buildMssTreeFromFolder instead");
        }




        //so, this is legacy code.

        VSGenericOctreeNode.ConcatenationMethodType Concatenation_type = VSGenericOctreeNode.ConcatenationMethodType.FLAT;
        // Appears only in log messages when parsing stops early.
        string typeOctree = "___";
        // Used as the grid size when the header ends right after the bounding box.
        int affichageGrille = VSOctree.DEFAULT_GRID_SIZE;
        // Left empty unless the header's metadata section is read.
        RvMetadataSet mt = new RvMetadataSet();
        
        RvPointRecordMeta rangedMeta = RvSpatialIndexingPointFormats.createLegacyRangedMeta();

        // Past this point only the legacy group format is handled.
        if (octreeVisitor.getGroupFormat().GetType() != typeof(Legacy_RvSpatialIndexingPointGroupFormat))
        {
            Debug.LogError("Format not Supported");
            return null;
        }

        // The legacy ranged meta is registered on the visitor before the header is parsed.
        octreeVisitor.setRangedMeta<RvSpatialIndexingPointFormats.LEGACY>(rangedMeta, 0);

        
        try
        {
            // Header layout: a min point line and a max point line, then an optional
            // concatenation-type line, then the grid size, then the metadata read by
            // RvMetadataSet.Read.
            StreamReader brIndex = new StreamReader(octreeVisitor.m_curFile.FullName);
            BB = readBoundingBox(brIndex);
            string line = brIndex.ReadLine();
            typeOctree = line;

            // A header that ends after the box leaves the type null and keeps the default grid
            // size and empty metadata.
            if (typeOctree != null) { 

            VSGenericOctreeNode.ConcatenationMethodType c_type = VSGenericOctreeNode.find(typeOctree);

            // When the third line names a known concatenation type or is "NONE", the grid size is
            // on the next line; otherwise the third line itself is taken as the grid size, so a
            // header whose third line is "256" gets a grid of 256.
            if (typeOctree != null && (c_type != VSGenericOctreeNode.ConcatenationMethodType.UNDEFINED
                                        || typeOctree.Equals("NONE")))
            {
                line = brIndex.ReadLine(); //INT : grid Size
            }

            // Only UNDEFINED and FLAT headers are read; any other type logs and returns null. A
            // non-numeric grid line throws FormatException, which the IOException handler below
            // does not catch.
            switch (c_type)
            {
                case VSGenericOctreeNode.ConcatenationMethodType.UNDEFINED:
                case VSGenericOctreeNode.ConcatenationMethodType.FLAT:
                        affichageGrille = int.Parse(line);

                        mt.Read(brIndex);
                    break;

                default:
                    Debug.Log("can't Read octrees of type " + typeOctree);
                    return null;

            }

            }

        }
        catch (IOException e)
        {
            // BB is null only if opening the file or reading the box threw; readPoint handles its
            // own IOExceptions, so a short or malformed box line yields a zero point plus the
            // project origin instead of reaching this handler.
            if (BB == null)
            {
                Debug.LogError("error reading bounding box for the octree at Path : " + octreeVisitor.getMainFile() + " :");
                Debug.LogError(e);
                return null;
            }
            else if (Concatenation_type == VSGenericOctreeNode.ConcatenationMethodType.UNDEFINED)
            {
                Debug.LogError(typeOctree + " not an actual concat method! :");
                Concatenation_type = VSGenericOctreeNode.ConcatenationMethodType.FLAT;
            }
        }

        // Results are stored on the visitor for the loader that follows.
        octreeVisitor.m_BB = BB;
        octreeVisitor.m_params.gridSize = affichageGrille;
        octreeVisitor.m_metadataSet = mt;

        // Concatenation_type is FLAT on every path that reaches here, so the legacy flat-folder
        // loader is the one chosen.
        octreeVisitor.m_concatType = Concatenation_type;
        switch (octreeVisitor.m_concatType)
        {
            case VSGenericOctreeNode.ConcatenationMethodType.SIZE_LIMIT:
                return buildOctreeFromSimpleConcat(octreeVisitor);

            case VSGenericOctreeNode.ConcatenationMethodType.FLAT:
                return buildOctreeFromFlatFolders(octreeVisitor);

            default:
                return null;
        }
    }

    /// <summary>
    /// Reads the main MMV file (.oc) and generate the corresponding VsOctreeNode.
    /// Recursively creates and reads the node files using a RvOctreeVisitor (and IRvSpatialIndexingFormat-implementations).
    /// </summary>
    /// <param name="octreeVisitor">RvOctreeVisitor that caused the invokation of this method</param>
    /// <returns>VSOctree loaded in memory</returns>
    public static VSOctree buildOctreeFromSimpleConcat(RvOctreeVisitor octreeVisitor)
    {
        // Only the OCTREEV1 group format is handled; anything else logs and returns null.
        System.Type groupFormatType = octreeVisitor.getGroupFormat().GetType();
        if (typeof(OCTREEV1_RvSpatialIndexingPointGroupFormat) == groupFormatType)
        {
            return buildOctreeFromV1(octreeVisitor);
        }
        Debug.LogError("error : Unknown Group format for building octree: " + octreeVisitor.getGroupFormat());
        return null;
    }

    protected static VSOctree buildOctreeFromFlatFolders(RvOctreeVisitor octreeVisitor)
    {
        // Only the legacy group format is handled, and it receives the visitor's top folder and
        // limit depth.
        System.Type groupFormatType = octreeVisitor.getGroupFormat().GetType();
        if (typeof(Legacy_RvSpatialIndexingPointGroupFormat) == groupFormatType)
        {
            return buildOctreeFromFlatFolders_legacy(octreeVisitor.m_topFolder, octreeVisitor.m_iLimitDepth);
        }
        Debug.LogError("error : Unknown Group format for building octree: " + octreeVisitor.getGroupFormat());
        return null;
    }

                          


    /// <summary>
    /// Initializes the instance from the RvOctreeVisitor metadata.
    /// </summary>
    public void initFromLoadInfo(RvOctreeVisitor octreeVisitor)
    {
        // Copies load settings from the visitor; setConcatenationMethodType runs here, so the
        // child-box function follows the visitor's concatenation type as well.
        m_rangedMeta = octreeVisitor.getRangedMeta();
        m_flatRecordFormats = octreeVisitor.getFormats();
        setConcatenationMethodType(octreeVisitor.m_concatType);
        m_gridSize = octreeVisitor.m_params.gridSize;
        m_metadata = octreeVisitor.m_metadataSet;
        m_groupFormat = octreeVisitor.getGroupFormat();
    }

    /// <summary>
    /// Reads the main MMV file (.oc) and generate the corresponding VsOctreeNode.
    /// Recursively creates and reads the node files using a RvOctreeVisitor (and IRvSpatialIndexingFormat-implementations).
    /// </summary>
    /// <param name="octreeVisitor">RvOctreeVisitor that caused the invokation of this method</param>
    /// <returns>VSOctree loaded in memory</returns>
    public static VSOctree buildOctreeFromV1(RvOctreeVisitor octreeVisitor)
    {

        // A visitor holds at most one octree, so a second call with the same visitor is refused
        // here.
        if (octreeVisitor.m_octree != null)
        {
            Debug.LogError("An octree is already associated with this octreeVisitor.");
            return null;
        }
        VSOctree octree = octreeVisitor.getNewInstance();
        if (octree == null)
            return null;

        // The visitor holds the new octree from this point, including when the read below throws
        // and null is returned.
        octreeVisitor.m_octree = octree;

        octree.initFromLoadInfo(octreeVisitor);

        Debug.Log("Created root");
        // initRoot derives a DepthMax from the box, but that value is overwritten by the visitor's
        // limit depth once the walk ends.
        octree.initRoot(octreeVisitor.m_BB);
        VSOctreeNode root = octree.GetRoot();
        // The root's local id is 0, matching the leading "0" of node id strings.
        root.setNodeLocalId(0);

        try
        {
            // A false result only logs, so a partially filled octree is still returned; an
            // exception returns null and skips closeCurrentFile.
            if (!octreeVisitor.readNodeIndexV1(octree, root))
            {
                Debug.LogError("Walking the nodes did not complete properly! Octree may be incomplete with some nodes unfilled.");
            }
            octreeVisitor.closeCurrentFile();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return null;
        }

        octree.DepthMax = octreeVisitor.m_iLimitDepth;
        // Runs only after every node is linked, so the compiled info covers the whole tree.
        octree.GetRoot().CompileInfoRecursive();
        return octree;
    }


    //building the root sheme:

    public void initRoot(RvBox boundingBox)
    {

        // A null parent marks this node as the root.
        m_root = createNode(boundingBox);
        m_root.setParent(null);


        double nodeSize = m_root.getGridSize();
        double granularity = m_root.getLimitGranularity();
        // DepthMax = ceil(log2(box size / (grid size * granularity))): a size of 1024 with grid
        // 128 and granularity 1 gives ratio 8 and depth 3, while ratio 10 gives 3.32 and rounds up
        // to 4.
        this.DepthMax = (int)Math.Ceiling(Math.Log(boundingBox.size() / (nodeSize * granularity)) / Math.Log(2));
    }




    //OK
    public static RvBox getBoundingBoxOctree_Old(int childIndex, RvBox BB)
    {

        // Returns the octant of BB for childIndex: each child spans min-to-center or center-to-max
        // on each axis, so BB (0,0,0)-(8,8,8) with index 2 gives (4,0,4)-(8,4,8).
        RvBox bbNode = null;

        Vector3 pMin = BB.min();
        Vector3 pMax = BB.max();
        Vector3 midPoint = BB.center();

        bbNode = new RvBox();

        // Case order: 0 all low, 1 high X, 2 high X and Z, 3 high Z, 4 high Y, 5 high X and Y, 6
        // all high, 7 high Y and Z; an index outside 0..7 gets an empty box with no points added.
        switch (childIndex)
        {
            case 0:
                bbNode.add(pMin);
                bbNode.add(midPoint);
                break;
            case 1:
                bbNode.add(midPoint.x, pMin.y, pMin.z);
                bbNode.add(pMax.x, midPoint.y, midPoint.z);
                break;
            case 2:
                bbNode.add(midPoint.x, pMin.y, midPoint.z);
                bbNode.add(pMax.x, midPoint.y, pMax.z);
                break;
            case 3:
                bbNode.add(pMin.x, pMin.y, midPoint.z);
                bbNode.add(midPoint.x, midPoint.y, pMax.z);
                break;
            case 4:
                bbNode.add(pMin.x, midPoint.y, pMin.z);
                bbNode.add(midPoint.x, pMax.y, midPoint.z);
                break;
            case 5:
                bbNode.add(midPoint.x, midPoint.y, pMin.z);
                bbNode.add(pMax.x, pMax.y, midPoint.z);
                break;
            case 6:
                bbNode.add(midPoint);
                bbNode.add(pMax);
                break;
            case 7:
                bbNode.add(pMin.x, midPoint.y, midPoint.z);
                bbNode.add(midPoint.x, pMax.y, pMax.z);
                break;
        }

        return bbNode;
    }

    public RvBox getBoundingBoxOctree_recursive(int depth, List<int> childTree, RvBox BB)
    {
        // Applies the current child-box function once per digit from position 1 to depth, skipping
        // the root digit at position 0; for digits 0,2,6 and depth 2 it takes the root box's child
        // 2, then that box's child 6. childTree needs at least depth + 1 entries.
        RvBox bb = BB;

        for (int i = 1; i <= depth; i++)
        {
            bb = getBoundingBoxOctree(childTree[i], bb);
        }

        return bb;
    }
    /// <summary>
    /// Builds the child box between BB's center and one corner chosen by the index bits; the X test
    /// is inverted, so a clear X bit picks max.x and a set one picks min.x, while Y and Z pick max
    /// when their bit is set.
    /// </summary>
    public static RvBox getBoundingBoxOctree_Next(int childIndex, RvBox BB)
    {
        RvBox bbNode = null;

        int xAxis = (childIndex & BIGX_BIT) != BIGX_BIT ? 0: 1;
        int yAxis = (childIndex & BIGY_BIT) != BIGY_BIT ? 0: 1;
        int zAxis = (childIndex & BIGZ_BIT) != BIGZ_BIT ? 0: 1;

        bbNode = new RvBox(
            BB.center(),
            new Vector3(
        xAxis == 0 ? BB.max().x: BB.min().x,
        yAxis == 0 ? BB.min().y: BB.max().y,
        zAxis == 0 ? BB.min().z: BB.max().z));

        return bbNode;
    }

    #endregion

    

    /// <summary>
    /// Every node is bound to this octree and gets the given box.
    /// </summary>
    public VSOctreeNode createNode(RvBox BB) => new VSOctreeNode(this, BB);

    public bool buildOctreeFromOctreeIndexationFile(RvOctreeVisitor octreeVisitor)
    {
        //Dictionary for control
        Dictionary<string, VSOctreeNode> dicoTempSempiternel = new Dictionary<string, VSOctreeNode>();

        // GetDirectoryName returns the parent of the top folder, so "C:\data\cloud" gives
        // "C:\data", while a trailing separator as in "C:\data\cloud\" gives "C:\data\cloud".
        string pathOctree = Path.GetDirectoryName(octreeVisitor.m_topFolder);
        //ordre des instructions important ici
        Vector3 globalOffset = GlobalManager.ProjectOrigin;

        StreamReader octreeReader = new StreamReader(octreeVisitor.getMainFile().FullName);

        //BOUNDING BOX
        Vector3 minBB = new Vector3();
        Vector3 maxBB = new Vector3();

        

        string line;
        // Counts only non-empty lines, because the increment sits inside the empty-line check.
        int cursor = 0;
        RvBox rootNodeBB = new RvBox();

        Console.Write("Building Octree ...");
        try
        {
            while ((line = octreeReader.ReadLine()) != null)
            {
                if (!line.Equals(""))
                {

                    char[] delimiters = new char[] { ' ' };
                    string[] segments = line.Split(delimiters);

                    if (cursor == 0)
                    {

                        for (int i = 0; i < segments.Length; i++)
                        {
                            // Commas become dots so that "1,5" parses as 1.5 under the invariant
                            // culture; splitting on spaces first keeps a decimal comma from being
                            // taken as a separator.
                            segments[i] = segments[i].Replace(",", ".");
                        }
                        minBB.Set(float.Parse(segments[0], CultureInfo.InvariantCulture),
                            float.Parse(segments[1], CultureInfo.InvariantCulture),
                            float.Parse(segments[2], CultureInfo.InvariantCulture));

                        // The project origin is added to both corners; unlike readPoint, X is not
                        // negated here.
                        minBB += globalOffset;
                        rootNodeBB.setMin(minBB);

                    }

                    if (1 == cursor)
                    {
                        for (int i = 0; i < segments.Length; i++)
                        {
                            segments[i] = segments[i].Replace(",", ".");
                        }
                        maxBB.Set(float.Parse(segments[0], CultureInfo.InvariantCulture),
                            float.Parse(segments[1], CultureInfo.InvariantCulture),
                            float.Parse(segments[2], CultureInfo.InvariantCulture));

                        maxBB += globalOffset;
                        rootNodeBB.setMax(maxBB);
                    }

                    if (2 == cursor)
                    {
                        DepthMax = int.Parse(segments[0]);
                    }

                    if (3 == cursor)
                    {
                        m_nbProjectPoints = long.Parse(segments[0]);
                    }

                    if (4 == cursor)
                    {
                        m_gridSize = int.Parse(segments[0]);
                    }

                    if (7 == cursor)
                    {
                        m_endDepthOfTopConcat = int.Parse(segments[0]);
                    }
                    if (8 == cursor)
                    {
                        m_concatanationStep = int.Parse(segments[0]);
                    }
                    if (9 == cursor)
                    {
                        // 0 means HORIZONTALLY and any other integer VERTICALLY; the child-box
                        // function is set to Old directly rather than through
                        // setConcatenationMethodType.
                        if (int.Parse(segments[0]) == 0)
                        {
                            m_concatenationMethodType = VSGenericOctreeNode.ConcatenationMethodType.HORIZONTALLY;
                        }
                        else
                        {
                            m_concatenationMethodType = VSGenericOctreeNode.ConcatenationMethodType.VERTICALLY;
                        }
                        getBoundingBoxOctree = getBoundingBoxOctree_Old;

                    }
                    if (10 == cursor)//Lire le nom du format
                    {
                        m_fileFormat = segments[0];
                        // Later point counts divide each node's byte length by this record size.
                        m_ptSsizeOfFormat = RvSpatialIndexingRecord_legacy.recordSize(m_fileFormat);
                    }

                    // For a line "0261 4096 1536" and a 16-byte record, the node has 96 points,
                    // depth 3, local id 1, parent "026" and data index 4096.
                    if (cursor > 10)
                    {

                        List<int> positionInOctree = new List<int>();
                        string s = segments[0];

                        char[] positionChar = s.ToCharArray();

                        //data in octree
                        long nbPoints = long.Parse(segments[2]) / m_ptSsizeOfFormat;

                        for (int i = 0; i < positionChar.Length; i++)
                        {
                            // Each character of the id is one child index; a non-digit throws
                            // FormatException, which the IOException handler does not catch.
                            positionInOctree.Add(int.Parse(positionChar[i].ToString()));
                        }
                        int maxiDepth = positionChar.Length - 1;
                        // Nodes deeper than the visitor's limit are dropped unless the limit is
                        // -1, which keeps every depth.
                        if (maxiDepth <= octreeVisitor.m_iLimitDepth || octreeVisitor.m_iLimitDepth == -1)
                        {

                            RvBox boundingBox = getBoundingBoxOctree_recursive(maxiDepth, positionInOctree, rootNodeBB);
                            VSOctreeNode node = createNode(boundingBox);

                            node.GetBoundingBox().size();

                            int nodeIndex = positionInOctree[maxiDepth];
                            node.setNodeLocalId(nodeIndex);
                            string parentId = "";
                            for (int i = 0; i < positionChar.Length - 1; i++)
                            {
                                parentId += positionChar[i].ToString();
                            }
                            // Only the root "0" has an empty parent id, so it gets no parent id.
                            if (!parentId.Equals(""))
                            {
                                node.setParentId(parentId);
                            }

                            node.setNbEigenPoints(nbPoints);

                            node.setDepth(maxiDepth);

                            node.setDepthLimit(DepthMax);
                            node.setFilePath(pathOctree);

                            node.setDataIndex(long.Parse(segments[1]));



                            node.setEndDepthOfTopConcat(m_endDepthOfTopConcat);
                            node.setConcatanationStep(m_concatanationStep);
                            // For HORIZONTALLY this call would switch to
                            // getBoundingBoxOctree_Next, so the next line puts Old back and every
                            // box in this loader comes from getBoundingBoxOctree_Old.
                            setConcatenationMethodType(m_concatenationMethodType);
                            getBoundingBoxOctree = getBoundingBoxOctree_Old;
                            node.setFileFormat(m_fileFormat);

                            // A repeated node id throws ArgumentException from Add.
                            dicoTempSempiternel.Add(s, node);
                        }
                    }


                    cursor++;
                }
            }

        }
        catch (IOException)
        {
            // Only IOException is caught; after it the linking pass still runs over the nodes read
            // so far.
            Console.Write("octree index File ReadingError");
        }

        // Second pass: the whole node list is needed before linking, because a child's line may
        // come before its parent's.
        foreach (KeyValuePair<string, VSOctreeNode> item in dicoTempSempiternel)
        {
            String key = item.Key;
            VSOctreeNode value = item.Value;


            if (value == null)
            {
                continue;
            }

            // The "0" entry becomes the root; without one m_root is not set here, and on a fresh
            // instance the CompileInfoRecursive call below then throws NullReferenceException.
            if (key.Equals("0"))
            {
                m_root = value;
            }
            else
            {
                // A parent id with no entry of its own leaves parentNode null, and the branch
                // below rebuilds that parent.
                dicoTempSempiternel.TryGetValue(value.getParentId(), out VSOctreeNode parentNode);
                // Only one missing level is rebuilt; the grandparent lookup uses the indexer, so a
                // missing grandparent throws KeyNotFoundException, and the rebuilt parent is not
                // added to the dictionary.
                if (parentNode == null)
                {
                    char[] parentChar = value.getParentId().ToCharArray();
                    List<int> listPosition = new List<int>();
                    for (int i = 0; i < parentChar.Length; i++)
                    {
                        listPosition.Add(int.Parse(parentChar[i].ToString()));
                    }
                    int maxiDepth = parentChar.Length - 1;
                    RvBox boundingBox = getBoundingBoxOctree_recursive(maxiDepth, listPosition, rootNodeBB);
                    parentNode = createNode(boundingBox);

                    value.GetBoundingBox().size();

                    int nodeIndex = listPosition[maxiDepth];
                    parentNode.setNodeLocalId(nodeIndex);
                    string parentId = "";
                    for (int i = 0; i < parentChar.Length - 1; i++)
                    {
                        parentId += parentChar[i].ToString();
                    }
                    parentNode.setParentId(parentId);

                    parentNode.setNbEigenPoints(0);

                    parentNode.setDepth(maxiDepth);

                    parentNode.setDepthLimit(DepthMax);
                    parentNode.setFilePath(pathOctree);


                    parentNode.setEndDepthOfTopConcat(m_endDepthOfTopConcat);
                    parentNode.setFileFormat(m_fileFormat);

                    VSOctreeNode grandParentNode = dicoTempSempiternel[parentNode.getParentId()];
                    parentNode.setParent(grandParentNode);
                    parentNode.getParent().setChild(parentNode.getNodeLocalId(), parentNode);
                }
                // Links both ways: the child's parent pointer and the parent's child slot at the
                // child's local id.
                value.setParent(parentNode);
                value.getParent().setChild(value.getNodeLocalId(), value);
            }
        }

        // Aggregation runs after all links exist, starting from the root.
        GetRoot().CompileInfoRecursive();

        Console.Write("Building Octree Done");

        // Set only when the method completes without an escaping exception.
        m_isOctreeReady = true;

        return true;
    }

    private int GetIndexOfPosition(Vector3 lookupPosition, Vector3 nodePosition)
    {
        // Bit layout here differs from the BIG*_BIT constants: Y is 4, X is 2, Z is 1, and ties go
        // to the low side because the test is strict; lookup (5,1,5) against node (4,4,4) gives
        // 2|1 = 3.
        int targetIndexOfChild =
            0 |
            (lookupPosition.y > nodePosition.y ? 4 : 0) |
            (lookupPosition.x > nodePosition.x ? 2 : 0) |
            (lookupPosition.z > nodePosition.z ? 1 : 0);

        return targetIndexOfChild;
    }

    //legacy
    private static RvBox readBoundingBox(StreamReader reader)
    {
        // The project origin is added to both corners after readPoint has negated their X.
        Vector3 globalOffset = GlobalManager.ProjectOrigin;

        Vector3 min = readPoint(reader) + globalOffset;
        Vector3 max = readPoint(reader) + globalOffset;
        return new RvBox(min, max);
    }

    private static Vector3 readPoint(StreamReader reader)
    {
        // Expects exactly three space-separated values, negates X and keeps Y and Z; a missing or
        // wrong-width line logs and returns the zero vector.
        try
        {
            string line = reader.ReadLine();
            if (line == null)
            {
                throw new EndOfStreamException("No line to Read point from");
            }

            char[] delimiters = new char[] { ' ' };
            string[] segments = line.Split(delimiters);

            // Two spaces in a row create an empty segment, so that line fails this count.
            if (segments.Length != 3)
            {
                throw new IOException("reading points needs 3 groups, got " + segments.Length + " ( " + line + ").");
            }

            Vector3 boundPos = new Vector3();
            //peut sans doute être optimisé!
            //facile à reconnaitre (divergent avec Nouvelle version)
            
            //ce serait bien de ne plus perdre de l'information avec les float!
            boundPos.x = -float.Parse(segments[0], CultureInfo.InvariantCulture);
            // No comma replacement happens here, so a decimal comma throws FormatException, which
            // is not caught.
            boundPos.y = float.Parse(segments[1], CultureInfo.InvariantCulture);
            boundPos.z = float.Parse(segments[2], CultureInfo.InvariantCulture);
            return boundPos;


        }
        catch (IOException)
        {
            // EndOfStreamException is an IOException, so both checks above end up here and the
            // method returns default(Vector3).
            Debug.LogError("octree index File ReadingError");
        }
        return default(Vector3);
    }


    //another legacy one: with smallNodes
    public static VSOctree buildOctreeFromFlatFolders_legacy(string parentFolder, int limitDepth)
    {
        // Reads the box from "_nodeIndex.txt", loads the small-node map, lists every .oc file
        // below the folder, sorts the files by name and rebuilds the tree with a stack of open
        // ancestors, filling gaps between file nodes from the small-node map.
        string nodeIndexPath = parentFolder + "\\_nodeIndex.txt";
        string smallNodesPath = parentFolder + "\\smallNodes.txt";
        FileInfo dir = new FileInfo(parentFolder);

        if (!File.Exists(nodeIndexPath))
        {
            Debug.LogError("error : no index file in the octree at Path : " + parentFolder);
            return null;
        }
        RvBox BB;

        try
        {
            BB = readBoundingBox(new StreamReader(nodeIndexPath));

        }
        catch (IOException e)
        {
            Debug.LogError("error reading bounding box for the octree at Path : " + parentFolder + " :");
            Debug.LogError(e.ToString());
            return null;
        }
        // A missing or unreadable smallNodes.txt gives null here; that only matters when a gap
        // must be filled, where ContainsKey throws NullReferenceException and the handler at the
        // end returns null.
        Dictionary<string, Vector2Int> smallNodes = readNodeMap(smallNodesPath);
        int format_size = RvSpatialIndexingRecord_legacy.recordSize(".oc");
        try
        {

            FileInfo[] files = new DirectoryInfo(parentFolder).GetFiles("*.oc", SearchOption.AllDirectories);
            List<FileInfo> filesList = new List<FileInfo>(files);

            if (files.Length == 0)
            {
                Debug.LogError("error : no projectNode files in the octree at Path : " + parentFolder);
                return null;
            }
            // UNDEFINED selects getBoundingBoxOctree_Old as the child-box function for every node
            // built here.
            VSOctree octree = new VSOctree();
            octree.setConcatenationMethodType(VSGenericOctreeNode.ConcatenationMethodType.UNDEFINED);

            Stack<VSOctreeNode> currentStackTop = new Stack<VSOctreeNode>();


            VSOctreeNode currentTop = null;
            RvSpatialIndexingPointFormats.LEGACY format = new RvSpatialIndexingPointFormats.LEGACY();
            filesList.Sort(nodePathComparator);
            foreach (FileInfo file in filesList)
            {
                // Drops the three-character ".oc" extension, so "0261.oc" becomes "0261".
                string nodeStringId = file.Name.Substring(0, file.Name.Length - 3);
                if (nodeStringId.Equals("smallNodes"))
                {
                    Debug.LogWarning("we're ignoring small nodes for now...");
                    continue;
                }
                // The last digit of the id is the node's index within its parent: "0261" gives 1.
                int nodeIndex = int.Parse(nodeStringId.Substring(nodeStringId.Length - 1, 1));

                VSOctreeNode node;
                // The first sorted file must be the root "0"; initRoot builds it from the header
                // box and derives DepthMax.
                if (currentTop == null)
                {
                    if (!"0".Equals(nodeStringId))
                    {
                        Debug.LogError("error : no 0.oc file ???");
                        return null;
                    }
                    Console.Write("created root");
                    octree.initRoot(BB);
                    node = octree.GetRoot();

                }
                else
                {
                    // Pops until the top of the stack is a prefix of the new id; if no node on the
                    // stack is, Peek on the emptied stack throws InvalidOperationException, which
                    // neither handler catches.
                    while (!isAncestor(currentTop, nodeStringId))
                    {
                        currentStackTop.Pop();
                        currentTop = currentStackTop.Peek();
                    }

                    // With top "02" and file "02615", smallNodesId is "61": nodes "026" and "0261"
                    // are built from the map before "02615" attaches under "0261".
                    if (!isParent(currentTop, nodeStringId))
                    {                        
                        string partialId = currentTop.getNodeStringGlobalId();
                        string smallNodesId = nodeStringId.Substring(
                            partialId.Length, nodeStringId.Length - 1 - partialId.Length);

                        foreach (char c in smallNodesId)
                        {

                            partialId += (c);
                            int id = int.Parse(c.ToString());
                            if (!smallNodes.ContainsKey(partialId))
                            {

                                Debug.LogError("nodes are not parent : " + partialId + ", " + nodeStringId);
                                Debug.LogError("and we couldn't find the missing links in smallNodes: " + smallNodesId);
                                return null;
                            }
                            // X is the data index and Y the byte length; each entry is removed
                            // once used, so it builds at most one node.
                            Vector2Int arg = smallNodes[partialId];
                            smallNodes.Remove(partialId);
                            node = octree.createNode(currentTop.getBoundingBoxOctreeOfChild(id));
                            currentTop.setChild(id, node);
                            node.setParent(currentTop);

                            node.setFile(dir);
                            node.setFormat(format);

                            node.setDataByteLength(arg.y);
                            node.setFilePath(parentFolder);

                            node.setDataIndex(arg.x);
                            
                            node.setNodeLocalId(id);

                            node.computeNodeStringID();
                            node.setIsSmallNode(true);

                            // Integer division, so a trailing partial record is not counted as a
                            // point.
                            long howManyPoints = arg.y / format_size;
                            node.setNbEigenPoints(howManyPoints);

                            currentTop = node;
                            currentStackTop.Push(node);

                        }
                    }

                    node = octree.createNode(currentTop.getBoundingBoxOctreeOfChild(nodeIndex));

                    // An index above 7 only logs a warning; the child is still stored at that
                    // index.
                    if (nodeIndex > 7)
                    {
                        UnityEngine.Debug.LogWarning("indices should never exceed 7. got " + nodeIndex);
                    }

                    currentTop.setChild(nodeIndex, node);
                    node.setParent(currentTop);
                }

                // A file node's data is the whole file: data index 0, byte length file.Length cast
                // to int, points file.Length / record size.
                node.setFile(dir);
                node.setFormat(format);

                node.setDataByteLength((int)file.Length);
                node.setDataIndex(0);
                node.setNodeLocalId(nodeIndex);

                node.computeNodeStringID();
                node.setFilePath(file.Directory.FullName);              


                node.setNbEigenPoints(file.Length / format_size);

                // Pushed so that following files in sorted order can attach beneath it.
                currentTop = node;
                currentStackTop.Push(node);

            }
            octree.GetRoot().CompileInfoRecursive();
            return octree;
        }
        catch (NullReferenceException e)
        {
            // Null references here include the null small-node map; both handlers log and fall
            // through to return null.
            Debug.LogError("error listing projectNode files for the octree at Path : " + parentFolder);
            Debug.LogError("We couldn't create the (h)ierarchy!");
            Debug.LogError(e.ToString());
        }
        catch (IOException e)
        {
            Debug.LogError("error listing projectNode files for the octree at Path : " + parentFolder);
            Debug.LogError(e.ToString());
        }
        return null;

    }

    /*

    * retutrns if id is a descendant of current tot

    * */
    private static bool isAncestor(VSOctreeNode currentTop, string id)
    {
        // A prefix test, so a node counts as its own ancestor: top "02" matches "0261" but not
        // "03".
        return id.StartsWith(currentTop.getNodeStringGlobalId());
    }
    /*
     * true iff  the String id is the parentNode String Id, the direct parental successor of currentTop
     * */
    private static bool isParent(VSOctreeNode currentTop, string id)
    {
        if (!isAncestor(currentTop, id))
        {
            return false;
        }
        // True when the id is exactly one character longer than the top's, i.e. a direct child.
        return currentTop.getNodeStringGlobalId().Length == id.Length - 1;
    }

    private static Dictionary<string, Vector2Int> readNodeMap(string fileName)
    {
        // Each line is "id dataIndex byteLength"; any exception, such as a missing file, a bad
        // number or a repeated id, logs and returns null, and an empty file gives an empty map.
        Dictionary<string, Vector2Int> map = new Dictionary<string, Vector2Int>();
        try
        {

            StreamReader reader = new StreamReader(fileName);

            string line = "";

            while ((line = reader.ReadLine()) != null)
            {
                if (!line.Equals(""))
                {
                    char[] delimiters = new char[] { ' ' };
                    string[] segments = line.Split(delimiters);
                    map.Add(segments[0], new Vector2Int(int.Parse(segments[1]), int.Parse(segments[2])));
                }
            }

        }
        catch (Exception e)
        {
            Debug.LogError("error reading smallNodes for the octree at Path : " + fileName + " :");
            Debug.LogError(e.ToString());
            return null;
        }
        return map;
    }


    #region RAF
    public static Stream GetRAF(FileInfo path, long pos, int length)
    {

        // The map is static, so one lock serialises mapping and view creation for every VSOctree
        // instance.
        lock (m_fileRAFMap)
        {
            if (!m_fileRAFMap.ContainsKey(path.FullName))
            {

                // Opened read-only with shared read, and the mapping is created with leaveOpen
                // false, so disposing the mapping also closes this stream.
                FileStream file = File.Open(path.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                m_fileRAFMap[path.FullName] = MemoryMappedFile.CreateFromFile(file,
                    null, path.Length, MemoryMappedFileAccess.Read, HandleInheritability.None, false);
            }

            // Each call returns a new view stream over [pos, pos + length) that the caller must
            // dispose; a length of 0 maps from pos to the end of the file.
            return m_fileRAFMap[path.FullName].CreateViewStream(pos, length, MemoryMappedFileAccess.Read);
        }
    }

    /**
     * Manually closing an m_fileRAF resource.
     * Removes listing in m_fileRAFMap when resource is released and does nothing when not in list or already closed.
     */
    private bool closeRAF(FileInfo path)
    {

        // Returns false when the file has no cached mapping or disposing it throws IOException,
        // and true once the entry is removed and disposed.
        if (!m_fileRAFMap.ContainsKey(path.FullName))
        {
            return false;
        }

        MemoryMappedFile raf = m_fileRAFMap[path.FullName];
        try
        {
            // Throws an exception if something is already using the raf
            if (m_fileRAFMap.Remove(path.FullName))
            {
                raf.Dispose();
                Debug.LogFormat("[Octree RAF] VsOctree n°{0} is closing officially file {1}", m_id, path.Name);
            }
        }
        catch (IOException e)
        {
            Debug.LogError(path + ": " + e);
            return false;
        }

        return true;
    }

    private bool ReadBytesWithRAF(FileInfo path, byte[] bytes, int iPos)
    {
        // Up to two read attempts: a failed read closes the cached mapping so that the next GetRAF
        // maps the file again; if closing fails the loop stops and false is returned.
        int tries = 0;
        while (tries <= 1)
        {
            //because IDisposable model
            using (Stream fileRAF = GetRAF(path, iPos, bytes.Length))
            {
                try
                {
                    // Any exception from this read goes to the close-and-retry path; exceptions
                    // from GetRAF itself are outside the try and propagate to the caller.
                    Script.Util.StreamUtil.ReadFully(fileRAF, bytes, bytes.Length);
                    return true;
                }
                catch (Exception e)
                {
                    if (!closeRAF(path))
                    {
                        Debug.LogError(path + ": " + e);
                        break;
                    }
                    //retry again since the stream might have been closed in between
                    tries++;
                    continue;
                }
            }// close the stream
        }

        Debug.LogError("Unable to open octree file: " + path);

        return false;
    }


    /// <summary>
    /// SIZE_LIMIT octrees read through the shared memory-mapped cache and return null on failure;
    /// every other concatenation type reads through RvIOHelper. The position is an int, so only
    /// offsets below 2^31 are reachable.
    /// </summary>
    public byte[] readNodeBytes(FileInfo path, int lenBytes, int iPos)
    {

        byte[] buffer;



        if (getConcatenationMethodType() == VSGenericOctreeNode.ConcatenationMethodType.SIZE_LIMIT)
        {
            buffer = new byte[lenBytes];
            if (!ReadBytesWithRAF(path, buffer, iPos))
                return null;
        }
        else
        {
            buffer = RvIOHelper.binaryFile2byteBuffer(path.FullName, iPos, lenBytes, false);
        }


        return buffer;
    }
    #endregion

    #region Release OCTREE

    /// <summary>
    /// Close all FileRAFs and release every resource (static / members).
    /// This operation can't be undone and the Octree will have to be re-created from scratch.
    /// </summary>
    public void ReleaseAllResources()
    {
        // The map is static, so this disposes the mappings of every instance; their later reads
        // map the files again through GetRAF.
        lock (m_fileRAFMap)
        {
            foreach (var fileRAF in m_fileRAFMap)
            {
                fileRAF.Value.Dispose();
            }

            m_fileRAFMap.Clear();
        }

        if (m_root != null)
        {
            // Each node frees its held data before the root is dropped, after which GetRoot
            // returns null and Walk or getOctreeBoundingBox throw.
            m_root.Walk((n) => { n.clearRAM(); return true; });
            m_root = null;
        }
    }
    #endregion

    /// <summary>
    /// Walk octree from root and executing func on each VSLodTerrainNode.
    /// </summary>
    /// <param name="func">Function taking a VSLodTerrainNode as argument.
    /// Return false to stop the walk, true to continue walking.</param>
    public void Walk(Func<VSOctreeNode, bool> func)
    {
        // Throws NullReferenceException when there is no root.
        GetRoot().Walk(func);
    }

    public void CopyClashFlags(VSOctree clashOctree)
    {
        // Both octrees need a root; the copy starts at the two roots and is passed true.
        VSOctreeNode node = this.GetRoot();
        VSOctreeNode clashNode = clashOctree.GetRoot();
        node.CopyClashes(clashNode, true);
    }

}
