/*
 * Loads a binary locator cache file into a nested dictionary that maps each project id to its own
 * locator-key-to-string table. LoadCache checks that the file exists and delegates to
 * ReadLocatorCache. ReadLocatorCache parses the header, accepts the file only if the PINF block
 * names the project given to the constructor, loads the shared key and string tables, then builds
 * one inner dictionary per project from index pairs and inline strings. Every load refills the
 * single m_tmpCache field, so a dictionary returned earlier changes when a later load runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Script.Util;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using UnityEngine;
using ViSuSerializing;

namespace Script.Ink
{
    public class LocatorsManager
    {
        /// <summary>
        /// Compared with the PINF block's first string by ordinal, case-sensitive equality; any
        /// other id rejects the file.
        /// </summary>
        private readonly string m_projectId;
        /// <summary>
        /// Outer keys are the project ids listed in the LINF block. Inner dictionaries map locator
        /// keys to string values.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> m_tmpCache = new Dictionary<string, Dictionary<string, string>>();

        public LocatorsManager(string projectId)
        {
            m_projectId = projectId;
        }

        /// <summary>
        /// Returns the same dictionary instance on each successful call, refilled in place, or null
        /// when the file is missing or invalid.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> LoadCache(string locatorsBinPath)
        {
            var locatorsFile = new FileInfo(locatorsBinPath);
            // Both conditions must hold. Otherwise the missing-file warning is logged.
            if (locatorsFile.Exists && locatorsFile.Directory != null)
            {
                // A false result covers signature, size and project mismatches as well as any
                // exception caught during parsing.
                if (ReadLocatorCache(locatorsFile, m_tmpCache))
                {
                    return m_tmpCache;
                }
                DebugUtil.Log(LogType.Warning, "[ProjectRoot][Locators] File not correct.");
            }
            else
            {
                DebugUtil.Log(LogType.Warning, $"[ProjectRoot][Locators] No file found at {locatorsBinPath}.");
            }

            return null;
        }

        /// <summary>
        /// File layout: a 20-byte header, then a project info block, then a string table that may
        /// be deflated, then a locator block that may be deflated and runs to the end of the file.
        /// Any signature, size or project mismatch returns false. The cache has already been
        /// cleared by then, so it may be left partly filled.
        /// </summary>
        private bool ReadLocatorCache(FileInfo file, Dictionary<string, Dictionary<string, string>> theCache)
        {
            // Repeats the existence check, but logs an error instead of a warning.
            if (!file.Exists)
            {
                UnityEngine.Debug.LogError($"[LOCCACHE] Locator cache file does not exist: {file.FullName}.");
                return false;
            }

            try
            {
                UnityEngine.Debug.Log($"[LOCCACHE] Reading Locator cache file {file.FullName}.");
                // Used only for the load-time log after a successful read.
                long startTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                // Cleared before parsing, so a failed read leaves no entries from an earlier load.
                theCache.Clear();

                // The whole file is held in memory. Each block below is a MemoryStream view over
                // this array at a computed offset.
                byte[] fileData = File.ReadAllBytes(file.FullName);
                int projectCount;
                int flags;
                int projectInfoBlockSize;
                int stringDataBlockSize;
                using (var inputFileStream = new MemoryStream(fileData))
                {
                    using (var header = new BinaryReaderFromJava(new BinaryReader(inputFileStream)))
                    {
                        // Each signature byte is widened directly to a char, so the four bytes are
                        // compared as single-byte characters.
                        if (!CompareSignature(ReadSignature(header), "LOCS"))
                        {
                            return false;
                        }

                        // Two single bytes are read and discarded to stay aligned with the header
                        // layout.
                        ReadUbyte(header);
                        ReadUbyte(header);
                        projectCount = ReadUShort(header);
                        flags = ReadUShort(header);
                        // Read unsigned, so the project info block can be at most 65535 bytes.
                        projectInfoBlockSize = ReadUShort(header);
                        stringDataBlockSize = ReadInt(header);
                        // The last header int must be zero, or the file is rejected.
                        if (ReadInt(header) != 0)
                        {
                            return false;
                        }
                    }
                }

                // 4 signature bytes, 2 single bytes, 3 shorts and 2 ints add up to 20 bytes.
                int headerBlockSize = 20;
                int projectInfoBlockOffset = headerBlockSize;
                // With a project info size of 40 and a string block size of 300, the string block
                // starts at 60 and the locator block at 360.
                int stringDataBlockOffset = projectInfoBlockOffset + projectInfoBlockSize;
                int locatorBlockOffset = stringDataBlockOffset + stringDataBlockSize;

                // If the header sizes point past the end of the array, this constructor throws,
                // and the catch below turns that into false.
                using (var projectInfoBlock = new MemoryStream(fileData, projectInfoBlockOffset, projectInfoBlockSize))
                {
                    using (var projectInfoBlockReader = new BinaryReaderFromJava(new BinaryReader(projectInfoBlock)))
                    {
                        if (!CompareSignature(ReadSignature(projectInfoBlockReader), "PINF")) return false;
                        // Only this first string is read. Anything else in the block is skipped by
                        // seeking to the next offset.
                        string projectId = projectInfoBlockReader.ReadString();
                        if (projectId != m_projectId) return false;
                    }
                }

                string[] locatorKeys;
                string[] stringDataBlock;
                using (var stringDataBinaryReaderStream = new MemoryStream(fileData, stringDataBlockOffset, stringDataBlockSize))
                {
                    using (var inflated = new MemoryStream())
                    {
                        // Flag bit 0 (value 1) means the block is inflated through SharpZipLib.
                        // Otherwise it is copied unchanged, so both paths leave the raw block in
                        // the same buffer.
                        if (MatchFlags(flags, CacheFlags.ZipStrings))
                        {
                            using (var inflater = new InflaterInputStream(stringDataBinaryReaderStream))
                            {
                                inflater.CopyTo(inflated);
                            }
                        } else stringDataBinaryReaderStream.CopyTo(inflated);

                        // CopyTo leaves the position at the end. Without rewinding, the reader
                        // would fail on its first read.
                        inflated.Seek(0, SeekOrigin.Begin);
                        using (var stringDataBlockReader = new BinaryReaderFromJava(new BinaryReader(inflated)))

                        {
                            if (!CompareSignature(ReadSignature(stringDataBlockReader), "SDAT")) return false;
                            // Read as a signed short. A stored count above 32767 comes back
                            // negative, the array allocation throws, and the load returns false.
                            int keyCount = stringDataBlockReader.ReadInt16();

                            // Locator entries refer to keys and strings by their position in these
                            // two tables, so the read order must be preserved.
                            locatorKeys = new string[keyCount];
                            for (int i = 0; i < keyCount; i++)
                            {
                                locatorKeys[i] = stringDataBlockReader.ReadString();
                            }

                            int stringCount = stringDataBlockReader.ReadInt16();
                            stringDataBlock = new string[stringCount];
                            for (int i = 0; i < stringCount; i++)
                            {
                                stringDataBlock[i] = stringDataBlockReader.ReadString();
                            }

                            // The string block must be consumed exactly; leftover bytes mean a
                            // layout mismatch.
                            if (stringDataBlockReader.BaseStream.Length != stringDataBlockReader.BaseStream.Position)
                            {
                                return false;
                            }
                        }
                    }
                }


                // The locator block has no stored size and runs to the end of the file.
                using (var locatorsStream = new MemoryStream(fileData, locatorBlockOffset, fileData.Length - locatorBlockOffset))
                {
                    using (var memInflated = new MemoryStream())
                    {
                        // Flag bit 1 (value 2) controls compression of this block, independently
                        // of the string block.
                        if (MatchFlags(flags, CacheFlags.ZipLocs))
                        {
                            using (var inflater = new InflaterInputStream(locatorsStream))
                            {
                                inflater.CopyTo(memInflated);
                            }
                        }
                        else locatorsStream.CopyTo(memInflated);

                        memInflated.Seek(0, SeekOrigin.Begin);

                        BinaryReaderFromJava projectInfoBlockReader;
                        using (projectInfoBlockReader = new BinaryReaderFromJava(new BinaryReader(memInflated)))
                        {
                            if (!CompareSignature(ReadSignature(projectInfoBlockReader), "LINF")) return false;

                            // The project count must match the header, and the following short
                            // must be zero.
                            if (projectInfoBlockReader.ReadInt16() != projectCount) return false;

                            if (projectInfoBlockReader.ReadInt16() != 0) return false;
                            for (int i = 0; i < projectCount; i++)
                            {
                                int checksum = projectInfoBlockReader.ReadInt32(); //CRC
                                string projectId = projectInfoBlockReader.ReadString();
                                // Each kind has a one-byte count, so a project holds at most 255
                                // entries of each kind. For counts 3, 2 and 1, the dictionary is
                                // presized for 6.
                                int countByte = projectInfoBlockReader.ReadByte();
                                int countInt = projectInfoBlockReader.ReadByte();
                                int countStr = projectInfoBlockReader.ReadByte();
                                var localCache = new Dictionary<string, string>(countByte + countInt + countStr);
                                for (int j = 0; j < countByte; j++)
                                {
                                    // Compact entries use byte indexes, so they reach only the
                                    // first 256 keys and strings. The other kinds use shorts. A
                                    // repeated key overwrites the earlier value.
                                    int key = projectInfoBlockReader.ReadByte();
                                    int value = projectInfoBlockReader.ReadByte();
                                    // An index outside either table throws
                                    // IndexOutOfRangeException. The load then returns false with
                                    // earlier projects already in the cache.
                                    localCache[locatorKeys[key]] =
                                        stringDataBlock[value];
                                }
                                for (int j = 0; j < countInt; j++)
                                {
                                    // Signed shorts, so indexes up to 32767 can be reached. A
                                    // negative value throws.
                                    int key = projectInfoBlockReader.ReadInt16();
                                    int value = projectInfoBlockReader.ReadInt16();
                                    localCache[locatorKeys[key]] = stringDataBlock[value];
                                }
                                for (int j = 0; j < countStr; j++)
                                {
                                    int key = projectInfoBlockReader.ReadInt16();
                                    // The value is stored inline rather than taken from the string
                                    // table, but the key still comes from the shared key table.
                                    string value = projectInfoBlockReader.ReadString();
                                    localCache[locatorKeys[key]] = value;
                                }
                                // A repeated project id replaces the earlier inner dictionary.
                                theCache[projectId] = localCache;
                            }
                        }
                    }

                    long endTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    UnityEngine.Debug.Log($"[LOCCACHE] Locator cache file {file.FullName} loaded in {endTime - startTime} ms.");

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Truncated data, a bad index or an inflate error all end here. They are logged at
                // normal level, not as errors.
                UnityEngine.Debug.Log("[LOCCACHE] erreur dans le cache locators : " + ex);
                return false;
            }
        }

        private enum CacheFlags : byte
        {
            ZipStrings = 0,
            ZipLocs = 1
        }


        /// <summary>
        /// Enum values are bit positions, not masks: ZipStrings tests bit 0 (value 1) and ZipLocs
        /// tests bit 1 (value 2).
        /// </summary>
        private bool MatchFlags(int testFlags, CacheFlags flagToTest)
        {
            // Header flags 3 mark both blocks as compressed, 2 marks only the locator block, and 0
            // marks neither.
            return (testFlags & (1 << (byte)flagToTest)) != 0;
        }

        private static bool CompareSignature(char[] signature, string str)
        {
            // Ordinal, case-sensitive comparison.
            string sig = new string(signature);
            return str.Equals(sig);
        }

        private static char[] ReadSignature(BinaryReaderFromJava reader)
        {
            return new[]
            {
                ReadChar(reader),
                ReadChar(reader),
                ReadChar(reader),
                ReadChar(reader)
            };
        }

        private static char ReadChar(BinaryReaderFromJava reader)
        {
            return (char)ReadUbyte(reader);
        }

        private static int ReadUbyte(BinaryReaderFromJava reader)
        {
            // Yields a value from 0 to 255.
            return reader.ReadByte() & 0xff;
        }

        private static int ReadInt(BinaryReaderFromJava reader)
        {
            return reader.ReadInt32();
        }

        private static int ReadUShort(BinaryReaderFromJava reader)
        {
            // The mask turns the signed short into 0 to 65535.
            return reader.ReadInt16() & 0xffff;
        }
    }
}
