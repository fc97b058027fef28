/*
 * Reads the block-structured header of spatial-index files into an RvOctreeVisitor. A file begins
 * with a 32-bit signature and a 32-bit block count, and each block then has a 16-bit type ID and a
 * size, 6 header bytes in all, followed by its payload. ReadFileHeader walks every block header to
 * fill the visitor's address book of payload ranges. ReadData picks a path by concatenation type
 * to scan forward for chosen blocks, skipping the rest, and readBlock decodes each wanted payload
 * into visitor fields or starts octree building. The visitor's m_iFilePosition must move in step
 * with every byte consumed, because the scan loop stops by comparing it with m_iSizeOfFile.
 */
using ViSuSerializing;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Script.General.Managers;
using UnityEngine.UI;

public class RvSpatialIndexingGroupInfoV1 //Reading file headers etc
{
    private const long MSO_MAX_FILE_SIZE = 0x80000000L;
    /// <summary>
    /// Compared with the first 32-bit value of every file in ReadSigAndNumBlocks.
    /// </summary>
    protected static int MSO1_SIGNATURE = 0x4D534F01;

    /// <summary>
    /// Installs the stream as m_input, which the scan loop needs to be non-null, and resets the
    /// tracked position to zero because the stream is read from its start. An unknown concatenation
    /// type is only logged and nothing is read.
    /// </summary>
    public static void ReadData(BinaryReaderFromJava inStream, RvOctreeVisitor rvOctreeLoadInfo) 
    {
        rvOctreeLoadInfo.m_input = inStream;
        rvOctreeLoadInfo.m_iFilePosition = 0;

        switch (rvOctreeLoadInfo.m_concatType) {
            case VSGenericOctreeNode.ConcatenationMethodType.SIZE_LIMIT:
                readConcatData(inStream, rvOctreeLoadInfo);
                return;
            case VSGenericOctreeNode.ConcatenationMethodType.FLAT:
                ReadFlatData(inStream, rvOctreeLoadInfo);
                return;
            default:
                Debug.LogError("Unknown concat method for readData");
                return;
        }
    }
    
    /// <summary>
    /// Rejects a block count of zero or less, then scans the file and reads every block in the
    /// FLAT_OCTREE_BLOCKS set before closing the file on the visitor.
    /// </summary>
    private static void ReadFlatData(BinaryReaderFromJava inStream, RvOctreeVisitor rvOctreeLoadInfo) {
        try
        {
            int iNumBlocks = ReadSigAndNumBlocks(inStream, rvOctreeLoadInfo);
            if (iNumBlocks <= 0) {
                throw new IOException("Wrong number of blocks in file! " + iNumBlocks.ToString());
            }

            skipToReadBlocks(inStream, rvOctreeLoadInfo, RvSpatialIndexingPointGroupFormat.RvBlockType.FLAT_OCTREE_BLOCKS);
            rvOctreeLoadInfo.closeCurrentFile();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// startNewFile must come first. Every block except the last is skipped, so the stream ends at
    /// the start of the last block's payload. Each call to addNextBlockPos sets m_iSizeOfFile to
    /// the end of the block just seen, so after the loop it holds the end of the last block.
    /// </summary>
    public static bool ReadFileHeader(BinaryReaderFromJava buff, RvOctreeVisitor octreeVisitor) { //Checks relative positions of Blocks within file rather than reading the contents
        octreeVisitor.startNewFile(buff);

        int iNumBlocks = ReadSigAndNumBlocks(buff, octreeVisitor);
        for (int i = 0; i < iNumBlocks; i++) {
            // Save the block position and potentially skip over reading
            bool bPassed = addNextBlockPos(buff, octreeVisitor, i != (iNumBlocks-1));
            if (!bPassed) return false;
        }

        octreeVisitor.closeCurrentFile();
        return true;
    }

    /// <summary>
    /// Consumes exactly two 32-bit values; a signature mismatch throws IOException before the block
    /// count is read.
    /// </summary>
    private static int ReadSigAndNumBlocks(BinaryReaderFromJava buff, RvOctreeVisitor octreeVisitor) {
        try
        {
            int iSignature = buff.ReadInt32();
            if (iSignature != MSO1_SIGNATURE) {
                throw new IOException("The OCX1 file signature (" + MSO1_SIGNATURE.ToString() + " doesn't match Read: " + iSignature.ToString());
            }

            int iNumBlocks = buff.ReadInt32();
            // Eight bytes: the signature plus the block count.
            octreeVisitor.m_iFilePosition += 8;
            
            return iNumBlocks;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public RvSpatialIndexingGroupInfoV1() { } //Default Constructor

    /// <summary>
    /// A visitor holding an octree takes the top-level path: it stops at the payload of the node
    /// index block without reading it. Any other file reads its R_CONCAT_OCTREE_BLOCKS blocks and
    /// closes.
    /// </summary>
    public static void readConcatData(BinaryReaderFromJava inStream, RvOctreeVisitor octreeVisitor) { 
        try {
            int iNumBlocks = ReadSigAndNumBlocks(inStream, octreeVisitor); 

            if (iNumBlocks <= 0) {
                throw new IOException("Wrong number of blocks in file! " + iNumBlocks.ToString());
            }

            if (octreeVisitor.m_octree != null)
            {
                RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType nextBlockType;
                // m_addressBook is filled by addNextBlockPos, so the checksum variant is chosen
                // only when that pass recorded it.
                if (octreeVisitor.m_addressBook.ContainsKey(RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_INDEX_CHECKSUM))
                {
                    octreeVisitor.m_bNodeChecksum = true;
                    nextBlockType = RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_INDEX_CHECKSUM;
                }
                else
                {
                    nextBlockType = RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_INDEX;
                }
               
                // skipToThenReadBlock throws when the block is absent, so UNDEFINED comes back
                // here only when reading a block type ID failed.
                if(skipToBlock(inStream, nextBlockType, octreeVisitor) == RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.UNDEFINED)
                   throw new IOException("Missing projectNode index block: " + nextBlockType);
            }
            else
            {
                // One of the none top-level files...
                // So let's just skip to the root node and let the octreeVisitor read its contents to build the octree save it in the file map
                skipToReadBlocks(inStream, octreeVisitor, RvSpatialIndexingPointGroupFormat.RvBlockType.R_CONCAT_OCTREE_BLOCKS);
                octreeVisitor.closeCurrentFile();
            }
        }
        catch (Exception) {
            throw;
        }
    }

    /// <summary>
    /// Wraps the single type in an array and scans without reading, leaving the stream and
    /// m_iFilePosition at the start of that block's payload.
    /// </summary>
    private static RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType skipToBlock(BinaryReaderFromJava inStream, RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType blockType, RvOctreeVisitor octreeVisitor) {
        RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType[] requestedBlocks = {blockType};
        try {
            return skipToThenReadBlock(inStream, octreeVisitor, false, requestedBlocks);
        }
        catch (Exception) {
            throw;
        }
    }
    
    public static RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType skipToReadBlocks(BinaryReaderFromJava buff, RvOctreeVisitor octreeVisitor,
                                                                                            params RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType[] blockTypes) {
        try {
            return skipToThenReadBlock(buff, octreeVisitor, true, blockTypes);
        }
        catch (Exception) {
            throw;
        }
    }

    /// <summary>
    /// With bReadToo false, the first matching block returns at once, positioned at its payload.
    /// With it true, each matching block is read and scanning goes on to the end of the file.
    /// Blocks outside the set are skipped.
    /// </summary>
    public static RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType skipToThenReadBlock(BinaryReaderFromJava buff, RvOctreeVisitor octreeVisitor, bool bReadToo,
                                                                                               params RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType[] blockTypes) {
        try {
            List<RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType> found = new List<RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType>(blockTypes.Length);
            RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType foundType=RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.UNDEFINED;

            // The loop ends when m_input is cleared or the tracked position reaches m_iSizeOfFile.
            while ((octreeVisitor.m_input != null) && (octreeVisitor.m_iFilePosition < octreeVisitor.m_iSizeOfFile)) {
                short iBlockTypeId;
                try {
                    iBlockTypeId = buff.ReadInt16();
                }
              
                catch (Exception e) {
                    // A failed read of the type ID ends the scan with UNDEFINED instead of
                    // throwing.
                    Debug.LogError(e);
                    return RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.UNDEFINED;
                }

                foundType = RvSpatialIndexingPointGroupFormat.RvBlockType.find(iBlockTypeId);
                octreeVisitor.m_iCurBlockSize = RvSpatialIndexingPointGroupFormat.RvBlockType.readSize(buff);
                // Moves past the 6-byte header of type ID and size.
                octreeVisitor.m_iFilePosition += 6;

                bool bSkipped = false;
                foreach (RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType blockType in blockTypes) {
                    if (foundType == blockType) {
                        found.Add(foundType);
                        bSkipped = true;
                        if (bReadToo) {
                            if (readBlock(buff, blockType, octreeVisitor)) {
                                // This break leaves only the foreach; the while loop goes on to
                                // the next block.
                                break;
                            }
                            throw new IOException("Found requested block, but couldn't Read it.");

                        }

                        return foundType;
                    }
                }

                if (!bSkipped) {
                    skipBytes(buff, octreeVisitor.m_iCurBlockSize); // For each block the scanner found, jump to next without Reading
                }

                // Assumes readBlock consumed exactly m_iCurBlockSize bytes; otherwise the tracked
                // position and the stream no longer agree.
                octreeVisitor.m_iFilePosition += octreeVisitor.m_iCurBlockSize;
            } //while

            // When no requested type was met before the end, this throws. Otherwise the value
            // returned is the type of the last block scanned, which need not be a requested one.
            if(found.Count <= 0) {
                throw new IOException("Couldn't find requested block(s) in MSO file: " + blockTypes.ToString());
            }
            // A requested type occurring more than once in the file makes found longer than the
            // request; this is only logged.
            if(found.Count > blockTypes.Length) {
                Debug.LogError(string.Format("Duplicates found?\n{0}\n{1}", found.ToString(), blockTypes.ToString()) );
            }
            return foundType;
        }
        catch (Exception) {
            throw;
        }
    } //skipToThenReadBlock

    public static void skipBytes(BinaryReaderFromJava buffIn, int iLength) { 
        try
        {
            buffIn.Skip(iLength);
        }
        
        catch (Exception) {
            throw;
        }
    }

    /// <summary>
    /// Records each payload as a range from its start to its end. Example: at position 8 a header
    /// moves the position to 14; a size of 100 gives the range 14 to 114, and skipping sets the
    /// position to 114. An unknown ID is logged but still recorded under UNDEFINED.
    /// </summary>
    public static bool addNextBlockPos(BinaryReaderFromJava buffIn, RvOctreeVisitor octreeVisitor, bool bSkipToPos) {
        try {
            short iBlockTypeId = buffIn.ReadInt16();
            RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType blockType = RvSpatialIndexingPointGroupFormat.RvBlockType.find(iBlockTypeId);

            if (blockType == RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.UNDEFINED) {
                Debug.LogError("addNextBlockPos found unknown block ID: "+iBlockTypeId);
            }

            int iBlockChunkSize = buffIn.ReadInt32();
            octreeVisitor.m_iFilePosition += 6; // sizeByte + block type

            int iEnd = octreeVisitor.m_iFilePosition + iBlockChunkSize;
            // Dictionary.Add throws if the same block type was already recorded, and the catch
            // below turns that into a general Exception.
            octreeVisitor.m_addressBook.Add(blockType, new RvUtil.IntRange(octreeVisitor.m_iFilePosition, iEnd));

            if (bSkipToPos) {
                skipBytes(buffIn, iBlockChunkSize);
                octreeVisitor.m_iFilePosition = iEnd;
            }

            octreeVisitor.m_iSizeOfFile = iEnd;

            return true;
        }
        catch (Exception err) {
            // The original exception's type is lost; only its text is carried in a plain
            // Exception.
            throw new Exception(err.ToString());
        }
    }

    /// <summary>
    /// Reads a 16-bit file index and a 16-bit file count. Mismatches are only logged. The first
    /// file read while m_iMaxFilesNeeded is zero or less sets that total.
    /// </summary>
    private static void readBlockFileCount(BinaryReaderFromJava buff, RvOctreeVisitor octreeVisitor) {
        short iPileId = buff.ReadInt16();
        short iNumFiles = buff.ReadInt16();

        if (octreeVisitor.m_iFileIndex != iPileId) {
            Debug.LogError("Was expecting to Read file index " + octreeVisitor.m_iFileIndex.ToString() + " but found " + iPileId.ToString());
        }
        if (octreeVisitor.m_iMaxFilesNeeded <= 0) {
            Debug.Log("ProjectRoot file says we need to load a total of " + iNumFiles.ToString() + " files.");
            octreeVisitor.m_iMaxFilesNeeded = iNumFiles;
        }
        // Example: with a total of 3 files, valid indexes are 0 to 2; index 3 logs "On file 3/2".
        if (octreeVisitor.m_iFileIndex >= octreeVisitor.m_iMaxFilesNeeded) {
            Debug.LogError("Error in readBlock: On file " + octreeVisitor.m_iFileIndex.ToString() + "/" + (octreeVisitor.m_iMaxFilesNeeded - 1).ToString());
        }
        return;
    }

    /// <summary>
    /// Reads six floats, min x, y, z then max x, y, z, converts each corner and shifts it by
    /// ProjectOrigin, and adds both to a new RvBox that replaces any earlier one.
    /// </summary>
    private static void readBlockBB(BinaryReaderFromJava buff, RvOctreeVisitor octreeVisitor)
    {
        Vector3 offsetLoc = GlobalManager.ProjectOrigin;

        octreeVisitor.m_BB = new RvBox();
       
        // Min and max both go through the survey-to-Unity conversion.
        Vector3 posMin = RvUtil.converterMysurveyToUnity(new Vector3(buff.ReadSingle(), buff.ReadSingle(), buff.ReadSingle()));
        posMin = posMin + offsetLoc;
        
        octreeVisitor.m_BB.add(posMin);
        // We've read min
        
        Vector3 posMax = RvUtil.converterMysurveyToUnity(new Vector3(buff.ReadSingle(), buff.ReadSingle(), buff.ReadSingle()));
        posMax = posMax + offsetLoc;
        octreeVisitor.m_BB.add(posMax);
        // We've read max - one could warn if the max appears to be below the min.

        return;
    }

    /// <summary>
    /// Each numeric block uses its payload size, m_iCurBlockSize, as the width of the value it
    /// holds. This returns false only when RANGED_META fails with an IOException or a node index
    /// block is met while an octree already exists; any other case returns true.
    /// </summary>
    public static bool readBlock(BinaryReaderFromJava buff, RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType blockType, RvOctreeVisitor octreeVisitor) {
        octreeVisitor.m_iBlockPos = 0;

        switch (blockType) {

            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.FILE_IND_COUNT:
                readBlockFileCount(buff, octreeVisitor);
                break;

            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.BB_32F_XYZ:
                readBlockBB(buff, octreeVisitor);
                break;

                // Global parameters that we need to set to properly Read the map/octree
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.GRID_SIZE:
                octreeVisitor.m_params.gridSize = (int)RvSpatialIndexingPointGroupFormat.RvBlockType.readIntType(buff, octreeVisitor.m_iCurBlockSize);
                break;
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.MAX_GRANULARITY:
                octreeVisitor.m_params.limitGranularity = (float)RvSpatialIndexingPointGroupFormat.RvBlockType.readFloatType(buff, octreeVisitor.m_iCurBlockSize);
                break;
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.COORD_PRECISION:
                octreeVisitor.m_params.fPosPrecision = (float)RvSpatialIndexingPointGroupFormat.RvBlockType.readFloatType(buff, octreeVisitor.m_iCurBlockSize);
                break;

                // metadata
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.NUM_POINTS_GLOBAL:
                octreeVisitor.m_iNumPointsGlobal = (int)RvSpatialIndexingPointGroupFormat.RvBlockType.readIntType(buff, octreeVisitor.m_iCurBlockSize);
                break;
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.DATE_CREATED:
                // The stored integer is used as .NET ticks; a value outside the DateTime range
                // makes the constructor throw.
                octreeVisitor.m_params.m_dateCreated = new DateTime(RvSpatialIndexingPointGroupFormat.RvBlockType.readIntType(buff, octreeVisitor.m_iCurBlockSize));
                break;
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ELAPSED_CREATED:
                octreeVisitor.m_iElapsedCreated = RvSpatialIndexingPointGroupFormat.RvBlockType.readIntType(buff, octreeVisitor.m_iCurBlockSize);
                break;
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.NUM_NODES_GLOBAL:
                octreeVisitor.m_iNumNodesGlobal = (int)RvSpatialIndexingPointGroupFormat.RvBlockType.readIntType(buff, octreeVisitor.m_iCurBlockSize);
                break;
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.MAX_STATIONS:
                // The cast to short keeps only the low 16 bits of a wider stored value.
                octreeVisitor.m_params.m_iMaxStationID = (short)RvSpatialIndexingPointGroupFormat.RvBlockType.readIntType(buff, octreeVisitor.m_iCurBlockSize);
                break;
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.MAX_DISTANCE:
                octreeVisitor.m_params.maxDistance = (short)RvSpatialIndexingPointGroupFormat.RvBlockType.readIntType(buff, octreeVisitor.m_iCurBlockSize);
                break;
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.SOURCE_TYPE:
                octreeVisitor.m_params.m_sourceType = OctreeSourceTypeClass.getTypeFromString(RvSpatialIndexingPointGroupFormat.RvBlockType.readStringType(buff));
                break;

            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.CHECKSUM_BEGIN:
                // Consumes no payload bytes.
                break;

            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.CHECKSUM_END:
                octreeVisitor.m_iChecksum = (int)RvSpatialIndexingPointGroupFormat.RvBlockType.readIntType(buff, octreeVisitor.m_iCurBlockSize);
                break;

            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.RANGED_META:
                try
                {
                    // A 16-bit value count comes first, then a metadata record read from the same
                    // stream.
                    short numOfValues = buff.ReadInt16();
                    octreeVisitor.setRangedMeta<RvSpatialIndexingPointFormats.OCTREE_V1>(new RvPointRecordMeta(buff), numOfValues);
                }
                catch (IOException err)
                {
                    Debug.LogError("readBlock RANGED_META failed: " + err);
                    return false;
                }

                break;

                // All Nodes
                // Which one we Read for the verticies depends on if we have the checksum, and if we got here through the ROOT file Reading or at the end of the concat file reading
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_INDEX:
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_INDEX_CHECKSUM:
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_INDEX_FLAT:
                // Node index blocks are decoded only while the visitor has no octree; otherwise
                // false is returned and nothing is consumed.
                if (octreeVisitor.m_octree != null) {
                    Debug.LogError(blockType.ToString() + " should never be reached by any file other than the MASTER! (fileIndex=0)");
                    return false;
                }

                octreeVisitor.m_bNodeChecksum = blockType == RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ALLNODE_INDEX_CHECKSUM;

                // Concatenation types other than these two build nothing.
                switch (octreeVisitor.m_concatType) {
                    case VSGenericOctreeNode.ConcatenationMethodType.SIZE_LIMIT:
                        VSOctree.buildOctreeFromSimpleConcat(octreeVisitor);
                        break;

                    case VSGenericOctreeNode.ConcatenationMethodType.FLAT:
                        VSOctree.buildOctreeFromFlatFolders_legacy(octreeVisitor.m_topFolder, octreeVisitor.m_iLimitDepth);
                        break;

                }

                break;

            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ROOT_INDEX:
            case RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ROOT_INDEX_CHECKSUM:
                Debug.LogError(blockType.ToString() + " should never be reached in this manner!");
                // The payload is skipped so that the stream stays in line with m_iFilePosition.
                skipBytes(buff, octreeVisitor.m_iCurBlockSize);
                break;

            default:
                // Skipping the whole payload keeps the next header read in line, even though the
                // content is unknown.
                skipBytes(buff, octreeVisitor.m_iCurBlockSize); // For each block the scanner found, jump to next without Reading
                Debug.LogError("UNKNOWN data in MSO.");
                break;
        }//switch

        return true;
    } //Readblock
    
}//ReadSpatialIndexingGroup
