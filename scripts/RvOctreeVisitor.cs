using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
/// <summary>
/// Reads the per-file headers and address books of a multi-file octree index, rebuilds the node
/// tree depth-first, and records each node's data offset, byte length and source file. It also
/// derives the compact per-depth record layouts from m_BB, m_params and m_iLimitDepth, so those
/// must be set before setCompactRangedFormat.
/// </summary>
public class RvOctreeVisitor
{
    public string m_topFolder;
    private FileInfo m_mainFile = null;
    public RvBox m_BB;
    public long m_iNumNodesGlobal = 0;
    public long m_iNumPointsGlobal = 0;
    public List<int> m_parseNodeEndIndex;

    private RvPointRecordMeta m_rangedRecordMeta = null;
    private RvSpatialIndexingPointGroupFormat m_groupFormat = null;
    private IRvSpatialIndexingFormat[] m_flatRecordFormats = null;
    public RvMetadataSet m_metadataSet = null;
    public VSGenericOctreeNode.ConcatenationMethodType m_concatType;
    public int m_iLimitDepth = 0; //< estimating the max octree depth from randomly reading a portion of the nodes.
    //< used for BulkIO and TCP/IP
    public int m_iBlockPos = 0;
    public int m_iCurBlockSize = 0;

    [Obsolete]
    List<FileInfo> m_dataFiles;
    public Int16 m_iFileIndex = 0; //< currently opened file index
    public int m_iMaxFilesNeeded = 0; //< final number of files that should be opened
    public ViSuSerializing.BinaryReaderFromJava m_input = null; //< Used in Load
    public VSOctree m_octree = null;
    public FileInfo m_curFile = null;

    public Dictionary<RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType, RvUtil.IntRange> m_addressBook = null;

    public int m_iFilePosition = 0;
    public int m_iNodeBytePosition = 0; //< How much we read from the file
    public int m_iSizeOfFile = 0;
    public int m_iAllNodeSize = 0;

    public List<VSOctreeNode> m_flatNodeList = new List<VSOctreeNode>();

    public int m_globalNodeIndex = 0; //< Current node being constructed. In mss it is not really global, but local to a flat node. xnr.
    public List<Tuple<RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType, RvUtil.IntRange>> m_mssAddressBook  = new List<Tuple<RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType, RvUtil.IntRange>>();
    public String m_flatNodeExt = ".olf.cdat";
    public long m_iDiscardedPoints = -1;

    public long getNumNodesGlobal()
    {
        return m_iNumNodesGlobal;
    }

    public long getNumPointsGlobal()
    {
        return m_iNumPointsGlobal;
    }
    public RvPointRecordMeta getRangedMeta()
    {
        return m_rangedRecordMeta;
    }
    public void setRangedMeta<C>(RvPointRecordMeta rvPointRecordMeta, int maxLevels)
        where C : IRvSpatialIndexingFormat

    {
        m_rangedRecordMeta = rvPointRecordMeta;
        // Passing the interface itself as C only stores the ranged meta and leaves
        // m_flatRecordFormats as it was, so getFormat and getMeta still need an earlier call with
        // a concrete format.
        if(typeof(C) != typeof(IRvSpatialIndexingFormat))
        {
            m_flatRecordFormats = VSOctree.flattenRecordMeta<C>(m_rangedRecordMeta, maxLevels);
        }
    }

    public RvSpatialIndexingPointGroupFormat getGroupFormat()
    {
        return m_groupFormat;
    }
    public void setGroupFormat(RvSpatialIndexingPointGroupFormat groupFormat)
    {
        m_groupFormat = groupFormat;
    }

    public IRvSpatialIndexingFormat[] getFormats()
    {
        return m_flatRecordFormats;
    }
    public IRvSpatialIndexingFormat getFormat(int depth)
    {
        return m_flatRecordFormats[depth];
    }
    public RvPointRecordMeta getMeta(int depth)
    {
        return m_flatRecordFormats[depth].getMeta();
    }

    public FileInfo getMainFile(){return m_mainFile;}
    public void setMainFile(FileInfo file) {m_mainFile = file;}

    public void calcDepthMax(int depth)
    {
        m_iLimitDepth = System.Math.Max(m_iLimitDepth, depth);
    }
    public SpatialIndexingParams m_params = null;
    public long m_iElapsedCreated = 0;//< How long did it take to create this octree, when did it start and when did it finish

    public long computeElapsedTime()
    {
        return (long)(System.DateTime.UtcNow - m_params.m_dateCreated).TotalMilliseconds;
    }

    /// <summary>
    /// The limit depth starts at Int32.MaxValue, and calcDepthMax can only raise it, so a real
    /// depth limit has to come from copyBasic.
    /// </summary>
    public RvOctreeVisitor(String topFolder) : this(topFolder, Int32.MaxValue)
    {
        m_iFilePosition = 0;
        m_iNodeBytePosition = 0;
        m_iFileIndex = 0;
        m_input = null;

        m_params = new SpatialIndexingParams();
    }

    private RvOctreeVisitor(String topFolder, int iLimitDepth)
    {
        m_topFolder = topFolder;
        m_iLimitDepth = iLimitDepth;

        m_params = new SpatialIndexingParams();
    }

    public void init(RvPointRecordMeta meta, RvSpatialIndexingPointGroupFormat groupFormat, string parentDir, RvOctreeVisitor octreeVisitor)
    {
        if (meta != null)
        {
            if (meta.isFlat())
            {
                UnityEngine.Debug.LogError("RvOctreeVisitor is expecting a ranged (not flat) RvPointRecordMeta!");
            }
            else
            {
                // C is the interface here, so maxLevels is ignored and no per-depth formats are
                // built.
                setRangedMeta<IRvSpatialIndexingFormat>(meta, m_globalNodeIndex);
            }
        }
        else
        {
            m_rangedRecordMeta = null;
        }
        m_topFolder = parentDir;
        m_groupFormat = groupFormat;

        string mainFile = System.IO.Path.Combine(m_topFolder, groupFormat.GetMainHeaderFileName()); 
        setMainFile(new FileInfo(mainFile));

        // This runs last, so m_params, m_iLimitDepth and m_BB from octreeVisitor override anything
        // set before it. A null octreeVisitor leaves them as they are.
        copyBasic(octreeVisitor);
    }

    /// <summary>
    /// Builds a ranged (depth -1) meta from fastRangedMeta. COORDS is rebuilt as per-depth ranges,
    /// NORMAL is kept only with bNormals, SOURCE_ID is resized, and every other attribute is
    /// copied. A second COORDS entry in the source would rebuild overlapping ranges, and
    /// canAddToRecord would reject them.
    /// </summary>
    public void setCompactRangedFormat(RvPointRecordMeta fastRangedMeta, bool bNormals)
    {
        RvPointRecordMeta compactRangedMeta = new RvPointRecordMeta(-1);

        foreach (RvRangedPointRecordAttribute att in fastRangedMeta.getAttributes())
        {
            switch (att.getType())
            {
                case RvRangedPointRecordAttribute.AttributeType.COORDS:
                    setOptimizedRangeCoords(compactRangedMeta); //< custom optimization of the coords ranges
                    break;
                case RvRangedPointRecordAttribute.AttributeType.NORMAL:
                    if(bNormals)
                        compactRangedMeta.addAttribute(att);
                    break;
                case RvRangedPointRecordAttribute.AttributeType.SOURCE_ID:
                    setOptimizedRangeStationID(compactRangedMeta); //< custom optimization of the projetID/sourceID
                    break;
                default:
                    compactRangedMeta.addAttribute(att);
                    break;
            }
        }

        // Flattens into one OCTREE_V1 format per depth from 0 to m_iLimitDepth, which is what
        // getFormat(depth) indexes.
        setRangedMeta<RvSpatialIndexingPointFormats.OCTREE_V1>(compactRangedMeta, m_iLimitDepth);
    }

    private void setOptimizedRangeStationID(RvPointRecordMeta rangedMeta)
    {
        int sizeInBytes = RvUtil.howManyBytesToFitInt(m_params.m_iMaxStationID); //< if only 1 station exists, byteSize=1 byte only
        // The FULL range makes one station-ID width apply at every depth.
        rangedMeta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.SOURCE_ID, sizeInBytes, RvRangedPointRecordAttribute.AttributeStyle.UNSIGNED,
                        RvUtil.IntRange.FULL, "StationID"));
    }

    /// <summary>
    /// Depth-first, preorder read of one node record and then its whole subtree. The record is a
    /// child bitmask byte, an Int32 data length and, with m_bNodeChecksum, an Int32 checksum that
    /// is read and discarded.
    /// </summary>
    public bool readNodeIndexV1(VSOctree oc, VSOctreeNode node)
    {
        try {
        // Checked before any byte is read, so a node record never starts in an exhausted block.
        // openNextFile replaces m_input and m_curFile.
        if (m_iBlockPos >= m_iCurBlockSize)
        {
            if (!openNextFile())
            {
                return false;
            }
        }

        byte cByte = m_input.ReadByte (); //<Write previously stored children infoByte, or 0

        //< NOTE: since RvOctreeVisitor::m_input was set to RvOctreeVisitor::m_mssFileIterator.m_input,
        //< this will also advance that stream's position
        node.computeNodeID();
        // The data index is the running byte offset before this node's own length is added.
        if (!node.setDataIndex(m_iNodeBytePosition)) //< keep track of how much we spent writing bulkData
        {
            throw new IOException("readNodeIndexV1 failed.");
        }

        //<Write nodeUByteArray
        Int32 iNodeByteArraySize = m_input.ReadInt32 (); //<Write infoNodeSize (previously calculated)

        // A negative length would move m_iNodeBytePosition backwards and corrupt every later
        // offset.
        if (iNodeByteArraySize < 0)
            throw new IOException("readNodeIndexV1 Read negative length.");

        m_iBlockPos += RvSpatialIndexingPointGroupFormat.RvBlockType.CHILDREN_BITMASK_SIZE + RvSpatialIndexingPointGroupFormat.RvBlockType.WRITE_SIZE;
        m_iFilePosition += RvSpatialIndexingPointGroupFormat.RvBlockType.CHILDREN_BITMASK_SIZE + RvSpatialIndexingPointGroupFormat.RvBlockType.WRITE_SIZE;

        if (m_bNodeChecksum)
        {
            m_input.ReadInt32 (); //<Write matchChecksum
            m_iBlockPos += RvSpatialIndexingPointGroupFormat.RvBlockType.CHECKSUM_SIZE;
            m_iFilePosition += RvSpatialIndexingPointGroupFormat.RvBlockType.CHECKSUM_SIZE;
        }

        node.setIsSmallNode(false);
        calcDepthMax(node.GetDepth());

        //< another file was opened and the size could be different
        RvPointRecordMeta meta = node.Octree.getMeta(node.GetDepth());
        RvSpatialIndexingPointFormats.OCTREE_V1 format = new RvSpatialIndexingPointFormats.OCTREE_V1(node, meta);//< this branches off into more depth levels
        node.setFormat(format);

        node.setDataByteLength(iNodeByteArraySize);
        node.setFile(m_curFile);

        // After this, m_iNodeBytePosition is the end offset of this node's data. The next node in
        // the same file starts there.
        m_iNodeBytePosition += iNodeByteArraySize; //< The node contributed with a total of this amount of bytes written to the file

        // The fields of this node are already consumed when this check fails. false stops the
        // whole recursion without reading the children.
        if (m_iNodeBytePosition > m_curFile.Length)
        {
            UnityEngine.Debug.LogError("ProjectNode start index is beyond the end of the file! " +
                "ProjectNode '" + node.getNodeIntegerGlobalId() + "' indexed starting at byte offset " + (m_iNodeBytePosition - iNodeByteArraySize)
                + " with projectNode length " + iNodeByteArraySize + ", but filesize of '" + m_curFile + "' is only " + m_curFile.Length + "bytes! The file is corrupted/truncated.");
            return false;
        }

        // Bit i of the mask says octant i exists. Children are read in bit order 0..7, and each
        // subtree is read fully before the next sibling, so the stream order must match.
        for (byte i = 0; i < 8; i++)
        {
            if (RvUtil.getBit(cByte, i))
            {
                VSOctreeNode child = oc.createNode(node.getBoundingBoxOctreeOfChild(i));
                node.setChild(i, child);
                child.setParent(node);
                child.setNodeLocalId(i);
                if (!readNodeIndexV1(oc, child))
                {
                    return false;
                }
            }
        }

        return true;

        } catch (Exception e) {
            UnityEngine.Debug.LogError(e);
            // The exception is logged here and rethrown. With nested calls, the same exception is
            // logged once per recursion level.
            throw;
        }
    }

    /// <summary>
    /// examines all the point records and adjusts the precision (number of bits) required to store the coordinates
    /// so that the finest detail is still encoded as exactly as a 32 bit IEEE float would precision-wise.
    /// By keeping floats as 32 bits relative to their parent node, you should be able to store 3 times as many points per MB.
    /// More generally, relative 32 bit precision store yields ~20 bits at the 0th level, and ~33 bits by the 9th projectNode level.
    /// </summary>
    /// <param name="rangedMeta"></param>
    private void setOptimizedRangeCoords(RvPointRecordMeta rangedMeta)
    {
        // Starts at 21 bits per axis, so the three axes fit in ceil(63/8) = 8 bytes. Each lowering
        // keeps the bits that fit in one byte less: 21->18->16->13->10->8->5->2->0 bits, for
        // 8,7,6,5,4,3,2,1 bytes.
        string coordString = "XYZ";
        RvUtil.IntRange totalCoordOverLaps = new RvUtil.IntRange(0, 0); //< [min_level, max_level] starting with just the 0th level

        float worstPrecision = System.Single.MaxValue;
        float cellSize = (float)m_BB.size(); //< use the root projectNode size for the 0th level
        int iBitsMaxCoordinate = 21; //< this is a special bit value where the full resolution of the projectNode fits comfortably within. (i.e. each 8 bits holds 1.33 lvls, each 64 bits holds 32 levels)
        // Only updated inside the lowering loop. After it, this holds the last resolution that was
        // still finer than needed, not 2^iBitsMaxCoordinate.
        long iFullResolution = 1 << iBitsMaxCoordinate; //< full root resolution in this bit
        int iNumBytes = 0;
        // Example: cell 100 with precision 0.001 gives a limit of 100000. 2^21 and 2^18 exceed it,
        // so depth 0 drops to 16 bits. At depth 1 the cell is 50 and the limit 50000, and 2^16
        // still exceeds it, so it drops to 13 bits.
        for (int depth = 0; depth <= this.m_iLimitDepth; depth++)
        {
            //< determine the smallest projectNode fidelity that could store the desired precision
            long iLimitResolution = (long)System.Math.Ceiling((double)(cellSize / m_params.fPosPrecision));

            //< crunch down depending on how quickly we adequately exceed the resolution
            while (1 << iBitsMaxCoordinate > iLimitResolution)
            {
                // The loop lowers until 2^bits no longer exceeds the resolution this cell needs.
                // One depth can lower several times.
                iFullResolution = 1 << iBitsMaxCoordinate; //< convenient since any power of 2 can be halved N-times 
                //< and still get a new, power of 2 fidelity
                iNumBytes = (int)System.Math.Ceiling(iBitsMaxCoordinate * 3f / 8f);

                //< we are crunching down, so start generating LOD entries in the meta's ranges. First need to determine anything already there
                iBitsMaxCoordinate = (int)((iNumBytes - 1) * 8.0f / 3.0f); //< one byte less for the 3d coordinates
                UnityEngine.Debug.Log(string.Format("  Lowering to {0} bits [{1},{2}]", iBitsMaxCoordinate, totalCoordOverLaps.min(), totalCoordOverLaps.max()));

                //< if we advanced the depth but there's no data worth recording from that level... there's simply no need to record the used bits.
                //< but if the lowest depth was not reached, at least record the max depth of this attribute type. Since that's where the bits are still being used!
                if (totalCoordOverLaps.max() != depth)
                {
                    // Flushes the depths gathered so far at the width used before this lowering.
                    // At depth 0 the range is still [0,0] == depth, so nothing is emitted and
                    // depth 0 simply gets the narrower width. A second lowering at the same depth
                    // emits nothing either.
                    rangedMeta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.COORDS, iNumBytes,
                        RvRangedPointRecordAttribute.AttributeStyle.XYZ_CENTERED_MOTOR_FLEX, new RvUtil.IntRange(totalCoordOverLaps), coordString));
                    // A new run starts at this depth. Each emitted attribute covers a contiguous
                    // run of depths with one byte width.
                    totalCoordOverLaps.set(depth, depth);
                }
            }//< end the current level

            //< if we're opening a file rather than writing one, we don't know what levels have coordnates
            totalCoordOverLaps.max(depth); //< so keep updating them 

            // Returning here leaves the current and deeper depths without a COORDS attribute.
            if (iBitsMaxCoordinate == 0) {
                UnityEngine.Debug.LogError("Unable to determine bit depth");
                return;
            }
            // The smallest cellSize / iFullResolution seen over all depths. The log below
            // multiplies it by 1000 to report it in mm.
            worstPrecision = System.Math.Min(cellSize / iFullResolution, worstPrecision); //< we are going to see worse precision that before, so this becomes the new precision. (smaller means worse)
            cellSize /= 2.0f; //< go to the next level
        } //< Optimization of coord bit ranges done

        // Emits the final run with the width reached at the last depth.
        iNumBytes = (int)System.Math.Ceiling(iBitsMaxCoordinate * 3f / 8f);
        rangedMeta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.COORDS, iNumBytes,
            RvRangedPointRecordAttribute.AttributeStyle.XYZ_CENTERED_MOTOR_FLEX, new RvUtil.IntRange(totalCoordOverLaps), coordString));

        UnityEngine.Debug.Log(string.Format("  The worst precision is {0:E2} [mm]", worstPrecision * 1000)); }
    public VSOctree getNewInstance()
    {
        try
        {
            m_octree = new VSOctree();
            return m_octree;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("error building octree at Path : " + m_topFolder);
            UnityEngine.Debug.LogError("" + e);
        }
        return null;
    }

    private void copyBasic(RvOctreeVisitor input)
    {
        if (input == null){ return;}
        // Fields are assigned from input. The counters and file state of this visitor are not
        // touched.
        m_params = input.m_params;
        m_iLimitDepth = input.m_iLimitDepth;
        m_BB = input.m_BB;
        m_iNumNodesGlobal = input.m_iNumNodesGlobal;

        m_iNumPointsGlobal = input.m_iNumPointsGlobal;
        m_iDiscardedPoints = input.m_iDiscardedPoints;
        m_iElapsedCreated = input.m_iElapsedCreated;
        if (m_BB == null)
            UnityEngine.Debug.LogError("error no BB was specified for the input octreeVisitor!");
    }

    public FileInfo getDataFile(int iFile)
    {
        try
        {
            // GetDataFileName is a format string whose {0} receives the file index.
            return new FileInfo(Path.Combine(m_topFolder, string.Format(getGroupFormat().GetDataFileName(), iFile.ToString())));
        }
        catch (IOException)
        {
            throw;
        }
    }
    public bool openNextFile()
    {
        try
        {
            closeCurrentFile();
            // The index is incremented before opening, so file 0 has to be opened through
            // openFile.
            m_iFileIndex++;
            return openFile(m_iFileIndex);
        }
        catch (IOException)
        {
            throw;
        }
    }
    public void closeCurrentFile()
    {
        try
        {
            if (m_input != null)
            {
                m_input.Close();
                m_input = null;
            }
        }
        catch (IOException)
        {
        }
       
    }

    public bool openFile(Int16 iFile)
    {
        try
        {
            m_iFileIndex = iFile;
            // m_curFile is set before the limit check so the error message can name the rejected
            // file. Index 0 is always attempted, even when m_iMaxFilesNeeded is 0.
            m_curFile = getDataFile(iFile);

            //< No more files to load, we've already loaded them all
            if (m_iFileIndex != 0 && m_iFileIndex >= m_iMaxFilesNeeded)
            {
                UnityEngine.Debug.LogError(string.Format("ProjectNode structure still has unfilled nodes: {0}" + 
                    "\nTrying to load file {1}/{2} (expected). All remaining nodes will be left empty." , m_curFile, m_iFileIndex + 1, m_iMaxFilesNeeded));
                return false;
            }

            // Only the header is read here. Both flags are ignored by calcCheckSumFile.
            if (!calcCheckSumFile(false, false))
            {
                UnityEngine.Debug.LogError("Could NOT properly Read header of file: " + m_curFile);
                return false;
            }

            //< The very first node
            m_iNodeBytePosition = getNodeDataStart(); //< the byte marker where bulk node geometry starts
            if (m_iNodeBytePosition < 0)
            {
                // When there is no ALLNODE_DATA block, getBlockDataLimits logs a warning before
                // this fallback is tried.
                m_iNodeBytePosition = getBlockDataStart(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.SMALLNODE_DATA); //< maybe small indexes file?
                if (m_iNodeBytePosition < 0)
                {
                    UnityEngine.Debug.LogError("Invalid projectNode address from header of file: " + m_curFile);
                    return false;
                }

                // The block that was found sets the concatenation type: SMALLNODE_DATA gives FLAT,
                // ALLNODE_DATA gives SIZE_LIMIT.
                m_concatType = VSGenericOctreeNode.ConcatenationMethodType.FLAT;
            }
            else
                m_concatType = VSGenericOctreeNode.ConcatenationMethodType.SIZE_LIMIT;

            getGroupFormat().readData(m_curFile, this);
            
            return true;
        }
        catch (IOException)
        {
            throw;
        }
    }

    /// <summary>
    /// Like openFile but without locating node data or calling readData. Unlike openFile, every
    /// exception is logged and turned into false.
    /// </summary>
    public bool OpenMssFile(Int16 iFile)
    {
        try
        {
            m_iFileIndex = iFile;
            m_curFile = getDataFile(iFile);

            //< No more files to load, we've already loaded them all
            if (m_iFileIndex != 0 && m_iFileIndex >= m_iMaxFilesNeeded)
            {
                UnityEngine.Debug.LogError(string.Format("ProjectNode structure still has unfilled nodes: {0}" +
                    "\nTrying to load file {1}/{2} (expected). All remaining nodes will be left empty.", m_curFile, m_iFileIndex +1, m_iMaxFilesNeeded));
                return false;
            }

            if (!calcCheckSumFile(false, false))
            {
                UnityEngine.Debug.LogError("Could NOT properly Read header of file: " + m_curFile);
                return false;
            }
            return true;
        }
        catch (Exception)
        {
            UnityEngine.Debug.LogError("error reading MSS/L file : " + m_curFile);
            return false;
        }
    }

    /// <summary>
    /// Only an IOException becomes false. Other exceptions from readFileHeader propagate.
    /// </summary>
    public Boolean calcCheckSumFile(bool bOverWrite, bool bHeavy)
    {
        try
        {
            getGroupFormat().readFileHeader(m_curFile, this);
        }
        catch (IOException e)
        {
            UnityEngine.Debug.LogError(e);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Gives a fresh, empty address book and zeroes all per-file counters. Block lookups before the
    /// first call hit a null m_addressBook and throw.
    /// </summary>
    public void startNewFile(ViSuSerializing.BinaryReaderFromJava buff)
    {
        m_input = buff;
        m_addressBook = new Dictionary<RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType, RvUtil.IntRange>();
        m_iSizeOfFile = 0;
        m_iBlockPos = 0;
        m_iCurBlockSize = 0;
        m_iFilePosition = 0;
        m_iNodeBytePosition = 0;
    }
    [Obsolete]
    public int getNodeDataStart()
    {
        return getBlockDataStart(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_DATA);
    }
    public int getBlockDataStart(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType blockType)
    {
        return getBlockDataStart(blockType, m_addressBook);
    }
    public RvUtil.IntRange getBlockDataLimits(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType blockType)
    {
        return getBlockDataLimits(blockType, m_addressBook);
    }

    public static int getBlockDataStart(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType blockType,
        Dictionary<RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType, RvUtil.IntRange> addressBook)
    {
        RvUtil.IntRange range = getBlockDataLimits(blockType, addressBook);
        // -1 marks a missing block, which callers test with < 0.
        if (range == null)
        {
            return -1;
        }
        return range.min();
    }
    public static RvUtil.IntRange getBlockDataLimits(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType blockType,
        Dictionary<RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType, RvUtil.IntRange> addressBook)
    {
        RvUtil.IntRange range;
        if (!addressBook.TryGetValue(blockType, out range) || range == null)
        {
            UnityEngine.Debug.LogWarning("Block " + blockType + " was not found in the distributed header!");
            return null;
        }
        return range;
    }
    public void addNewNodeRange()
    {
        UnityEngine.Debug.Log(string.Format("Adding projectNode range ({0}): start projectNode {1} ({2} bytes)", m_iFileIndex,m_globalNodeIndex, m_iAllNodeSize));
        // The list takes pairs in the order byte size, node index, and must be assigned before the
        // first call. The node index is not reset, so it counts across files.
        m_parseNodeEndIndex.Add(m_iAllNodeSize);
        m_parseNodeEndIndex.Add(m_globalNodeIndex);
        m_iAllNodeSize = 0;
        m_iFileIndex++;
    }
    public void addNodeToFlatList(VSOctreeNode node, int addOneNodeSize)
    {
        // A null node is logged and changes neither the size total nor m_globalNodeIndex.
        if(node!= null)
        { 
            m_flatNodeList.Add(node);
        }else{
            UnityEngine.Debug.LogError(string.Format("ProjectNode[{0}] is null!", m_globalNodeIndex));
            return;
        }
        m_iAllNodeSize += addOneNodeSize;
        m_globalNodeIndex++;
    }

    public MemoryStream m_outSmallIndexList = new MemoryStream();//< Used in bulkIO
    public int m_numSmallNodes = 0;//< Used in bulkIO
    public Dictionary<string, Vector2> m_smallNodesMap = new Dictionary<string, Vector2>();
    public bool m_bNodeChecksum;
    public int m_iChecksum;
    public byte[] m_payload;
    public int m_numChildren;
    public long getMaxFileSize()
    {
        return getGroupFormat().GetMaxFileSize();
    }
}
