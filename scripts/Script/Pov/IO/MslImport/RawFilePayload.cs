/*
 * Payload for a block that embeds a file. It reads the file's Int32 length and records where the
 * file bytes lie in the stream. Then it skips either the bytes themselves (heavy, under
 * ALLNODE_DATA) or only 4 bytes (light), and finally reads the file name. Lightness comes from
 * MslPayload.IsLight, so the node must be attached before reading.
 */
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using ViSuSerializing;
using WebSocketSharp;
using Debug = UnityEngine.Debug;

using static RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
    public class RawFilePayload : MslPayload
    {
        private FileInfo m_file;
        readonly RawFilePayload m_payloadPartner;

        /// <summary>
        /// Stream range of the embedded file bytes alone, separate from the payload range, which
        /// also covers the length and the name.
        /// </summary>
        private readonly RvUtil.LongRange m_rangeFile = new RvUtil.LongRange();

        public RawFilePayload(FileInfo file, long iStart, long iEnd) : base(iStart, iEnd)
        {
            m_file = file;
            // Sizes are read as Int32 from the stream, so files over int.MaxValue bytes are
            // refused at construction.
            if (file?.Length > int.MaxValue) throw new System.Exception("File is too large! " + file);
        }

        /// <summary>
        /// The end is the start plus the file's length: start 100 with a 2048-byte file gives
        /// 100-2148, and without a file the range is 100-100.
        /// </summary>
        public RawFilePayload(FileInfo file, long iStart) : this(file, iStart, iStart + (file?.Length ?? 0))
        {
        }

        public RawFilePayload([NotNull] FileInfo file) : this(file, 0)
        {
        }

        public RawFilePayload([NotNull] RawFilePayload pSrc) : base(pSrc)
        {
            m_file = pSrc.GetFile();
            m_payloadPartner = null;
            m_rangeFile = new RvUtil.LongRange(pSrc.m_rangeFile);
        }

        protected override MslPayload CloneSelf()
        {
            return new RawFilePayload(this);
        }

        public override BlockType GetBlockType()
        {
            return BlockType.RAW_FILE;
        }

        FileInfo GetFile()
        {
            return m_file;
        }

        public RvUtil.LongRange GetRangeFile()
        {
            return m_rangeFile;
        }

        public long GetByteStartFile()
        {
            return m_rangeFile.min();
        }

        public long GetByteEndFile()
        {
            return m_rangeFile.max();
        }

        public long GetByteSizeFile()
        {
            return m_rangeFile.size();
        }

        public bool IsEmptyRangeFile()
        {
            return m_rangeFile.size() == 0;
        }

        public int GetBytesPayloadHeader()
        {
            // Light blocks carry 4 extra header bytes, giving 8 for light and 4 for heavy.
            return 4 + (IsLight() ? 4 : 0);
        }

        public string GetFileName()
        {
            return GetFile()?.Name;
        }

        private bool SetFileName([CanBeNull] FileInfo fileName)
        {
            // Null or unnamed input is refused and leaves the current file unchanged.
            if (fileName == null)
                return false;

            if (string.IsNullOrEmpty(fileName.Name))
                return false;

            m_file = new FileInfo(fileName.FullName);
            if (RvUtil.IsEmpty(GetExtFile()))
                Debug.LogWarning("Sub-file has no extension!");
            return true;
        }

        public string GetExtFile()
        {
            return m_file.Extension;
        }

        public override string ToString()
        {
            var str = string.Format("{0} File='{1}'", base.ToString(), GetFileName());
            if (m_payloadPartner != null)
                str += ", " + (IsLight() ? "Heavy" : "Light") + " partner: " + m_payloadPartner.GetRangePayload();

            return str;
        }

        protected override bool SerializePayload(BinaryReaderFromJava dis)
        {
            if (!base.SerializePayload(dis)) return false;

            var fileLength = dis.ReadInt32(); // Now we know the file size!
            // The range starts at the reader's byte count just after the length; for example,
            // count 200 and length 50 give 200-250.
            m_rangeFile.set(dis.GetByteCount(), dis.GetByteCount() + fileLength);

            if (IsLight())
            {
                // For light blocks only 4 bytes are skipped here; heavy blocks skip the full file
                // data in the branch below.
                if (dis.SkipAndGetLength(4) != 4) return false;
            }
            else
            {
                if (dis.SkipAndGetLength(fileLength) != fileLength)
                    return false;
            }


            var fileName = dis.ReadString();

            // An empty name is passed on as null, which SetFileName refuses, so m_file keeps its
            // earlier value.
            if (fileName.IsNullOrEmpty())
                SetFileName(null);
            else
                SetFileName(new FileInfo(fileName));
            return true;
        }
    }
}
