/*
 * Locates and indexes the images embedded in one MSL file. Build parses the header into a tree and
 * keeps the raw-image leaves under its first ALLNODE_DATA node. CreateImages must run after Build:
 * for each leaf it opens the file again, reads the Int32 length stored at the payload start plus
 * 7, and stores the resulting byte range in an MsData keyed by file name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.Utilities;
using UnityEngine;
using ViSuSerializing;

namespace Script.Pov.IO.MslImport
{
    public class MslSource
    {
        private readonly FileInfo m_file;
        

        /// <summary>
        /// Becomes null after Build when the tree has no ALLNODE_DATA node; CreateImages checks for
        /// that.
        /// </summary>
        private List<IMslTreeNode<MslPayload>> m_heavyImageList = new List<IMslTreeNode<MslPayload>>();
        private Dictionary<string, MsData> m_currentImages = new Dictionary<string, MsData>();

        public MslSource(FileInfo mssFile)
        {
            m_file = mssFile;
        }

        public Dictionary<string, MsData> GetAllImagesInCurrentFile()
        {
            // Returns null rather than an empty dictionary when no image was collected.
            if (m_currentImages.Count > 0) return m_currentImages;
            return null;
        }
        public FileInfo GetSourceFile()
        {
            return m_file;
        }
        public bool Build()
        {
            var msl = new Msl_Parser();
            if (msl.readFileHeader(m_file, null))
            {
                // The tree root comes from a static field on the parser, not from the parser
                // instance.
                var root = Msl_Parser.m_root;
                m_heavyImageList = MslNode.FindRawImagesUnderFirstHeavyNode(root);

                return true;
            }

            return false;
        }

        public bool CreateImages()
        {
            if (m_heavyImageList.IsNullOrEmpty()) return false;
            foreach (var heavyNode in m_heavyImageList)
            {
                var o = heavyNode.GetPayload();

                var start = o.GetRangePayload().min() + 7;
                var rawImagePayload = (ImageResourcePayload)o;

                var name = rawImagePayload.GetFileName();


                // Each image gets a fresh stream that starts at position 0, so the relative Skip
                // in RetrieveLength lands on the absolute offset.
                using (Stream stream = m_file.OpenRead())
                {
                    var java = RvUtil.WrapToJavaBinaryReader(stream);

                    var data = new MsData(rawImagePayload.GetExtFile(), RetrieveRange(java, start), name, m_file,rawImagePayload.GetKeyLoc());
                    java.ReadBytes((int)data.DataRange.max() - (int)data.DataRange.min());
                    // TryAdd keeps the first image stored under a name and drops later duplicates.
                    m_currentImages.TryAdd(name, data);
                }
            }


            return true;
        }

        private int RetrieveLength(BinaryReaderFromJava java, long start)
        {
            java.Skip(start);
            return java.ReadInt32();
        }

        private RvUtil.LongRange RetrieveRange(BinaryReaderFromJava java, long start)
        {
            var length = RetrieveLength(java, start);

            // The data starts after the 4-byte length; for example, start 1000 with length 500
            // gives 1004-1504.
            return new RvUtil.LongRange(start + 4, start + 4 + length);
        }


        public Image ReadImage(LocResourceKey toSearch)
        {
            var obj = new GameObject();
            
            return null;
        }
    }

    /// <summary>
    /// Immutable record of where one embedded image's bytes lie and in which file, with its
    /// extension, name and resource key.
    /// </summary>
    public class MsData
    {
        public readonly RvUtil.LongRange DataRange;
        public readonly string Extension;
        public readonly string Name;
        public readonly FileInfo File;
        public readonly LocResourceKey LocResourceKey;

        public MsData(string getExtFile, RvUtil.LongRange retrieveRange, string name, FileInfo file, LocResourceKey loc)
        {
            Extension = getExtFile;
            DataRange = retrieveRange;
            Name = name;
            File = file;
            LocResourceKey = loc;
        }
    }
}
