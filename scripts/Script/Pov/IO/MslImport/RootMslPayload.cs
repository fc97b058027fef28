using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using ViSuSerializing;

namespace Script.Pov.IO.MslImport
{
    /**
     * Defines the "root" block of the MSL file.
     */
    public class RootMslPayload : MslPayload
    {
        /// <summary>
        /// The signature is a 32-bit int so it can be compared with the first four bytes of the
        /// file in one test.
        /// </summary>
        public static readonly int MSL_SIGNATURE = 1297304577; // 'M', 'S', 'L', '\x0001'

        private FileInfo m_fileMsl;

        private FileInfo m_fileLoc;

        private readonly bool m_bIsReading;

        private readonly LocResourceKey m_pack;


        /// <summary>
        /// default root constructor, assumes writing.
        /// </summary>
        public RootMslPayload() : this(null, null, new LocResourceKey(null), 0L, 0L)
        {
        }

        /// <summary>
        /// constructor filling in files for reading. throws if a file is rejected
        /// </summary>
        public RootMslPayload([CanBeNull] FileInfo fileMsl, [CanBeNull] FileInfo fileLoc)
            : this(fileMsl, fileLoc, new LocResourceKey(null), 0L, 0L)
        {
        }

        /// <summary>
        /// Copy constructor used by CloneSelf; the copy shares the same FileInfo objects and the
        /// reading flag with the source.
        /// </summary>
        public RootMslPayload([NotNull] RootMslPayload pSrc) : base(pSrc)
        {
            m_fileMsl = pSrc.m_fileMsl;
            m_fileLoc = pSrc.m_fileLoc;
            m_bIsReading = pSrc.m_bIsReading;
        }

        /// <summary>
        /// full constructor. throws if either file is rejected
        /// </summary>
        /// <param name="fileMsl">file to load from</param>
        /// <param name="fileLoc">file to search for points in</param>
        /// <param name="key">pack key to load resources from</param>
        /// <param name="iMin">file position to attempt load from</param>
        /// <param name="iMax">upper limit on loaded data</param>
        public RootMslPayload([CanBeNull] FileInfo fileMsl, [CanBeNull] FileInfo fileLoc, LocResourceKey key,
            long iMin, long iMax) : base(iMin, iMax)
        {
            // The files are checked before the pack key is stored, so a rejected file throws and
            // no half-built root is returned.
            if (!SetFileMsl(fileMsl))
            {
                throw new Exception("Invalid MSL file: " + fileMsl);
            }

            if (!SetFileLoc(fileLoc))
            {
                throw new Exception("Invalid LOC file: " + fileLoc);
            }

            m_pack = key;
            m_bIsReading = fileMsl != null || fileLoc != null;
        }

        /// <summary>
        /// Each payload subclass clones into its own type, so the copy keeps the block type the
        /// source reports.
        /// </summary>
        protected override MslPayload CloneSelf()
        {
            return new RootMslPayload(this);
        }

        /// <returns> MSL wrapper on file, or null if no file </returns>
        public FileInfo GetFileMsl()
        {
            return m_fileMsl;
        }

        /// <returns> LOC wrapper on file, or null if no file </returns>
        public FileInfo GetFileLoc()
        {
            return m_fileLoc;
        }

        /// <returns> true on success - false only if param is null and not accepted as .msl </returns>
        public bool SetFileMsl(FileInfo fileMsl)
        {
            // A non-null file is always accepted here; only a null argument goes through the MSL
            // check.
            if (fileMsl == null && !LocResourceKey.IsMsl(fileMsl))
                return false;
            m_fileMsl = fileMsl;
            return true;
        }


        /// <returns> true on success - false only if param is null and an empty name is not a locator file </returns>
        private bool SetFileLoc(FileInfo fileLoc)
        {
            // A null locator is kept only when the empty name is accepted as a locator file; any
            // non-null file is always stored.
            if (fileLoc == null && !LocResourceKey.IsLocatorFile("")) return false;
            m_fileLoc = fileLoc;
            return true;
        }

        /// <summary>
        /// Marks this payload as the root block, so code that dispatches on block type treats it as
        /// the file root.
        /// </summary>
        public override RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType GetBlockType()
        {
            return RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType.ROOT;
        }

        public string GetName()
        {
            return "Root";
        }

        /// <returns> the reading flag of this object </returns>
        public bool IsReading()
        {
            return m_bIsReading;
        }

        /// <returns> 'MSL' + '\1'. a 32 bit int unique to MSL format </returns>
        public static int GetSigMSL()
        {
            return MSL_SIGNATURE;
        }
    }
}
