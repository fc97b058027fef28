/*
 * Reads a VIEW block: a resource key, two integer pairs for the dims and subdivisions, and the
 * image file extension, which is looked up as an enum.
 */
using JetBrains.Annotations;
using UnityEngine;
using ViSuSerializing;

using static RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
    public class PanoViewMslPayload : MslPayload
    {
        private VSImageReader.ImageFileExt m_ext;
        private LocResourceKey m_type = LocResourceKey.UNKNOWN;
        private readonly RvUtil.IntRange m_dims = new RvUtil.IntRange();
        private readonly RvUtil.IntRange m_subdivisions = new RvUtil.IntRange();

        public PanoViewMslPayload([CanBeNull] PanoViewMslPayload toClone)
        {
            // Cloning from null, as the parameterless constructor does, keeps the defaults: an
            // UNKNOWN key and untouched ranges.
            if(toClone == null) return;
            m_type = toClone?.m_type ?? LocResourceKey.UNKNOWN;
            m_dims.Set(toClone.m_dims);
            m_subdivisions.Set(toClone.m_subdivisions);
            m_ext = toClone.m_ext;
        }

        public PanoViewMslPayload() : this(default)
        {
        }

        protected override bool SerializePayload(BinaryReaderFromJava dis)
        {
            // The stream order is fixed: key, the dims pair, the subdivisions pair, then the
            // extension string.
            m_type = new LocResourceKey(dis);
             m_dims.set(dis.ReadInt32(), dis.ReadInt32());
             m_subdivisions.set(dis.ReadInt32(), dis.ReadInt32());
            // Leading and trailing dots are trimmed, so .jpg becomes jpg before FindExt looks it
            // up.
            var extStr = dis.ReadString().Trim('.');

            m_ext = VSImageReader.FindExt(extStr);
            
            return true;
        }

        public string GetExtension()
        {
            // Returns the enum name of the matched extension, not the raw string that was read.
            return m_ext.ToString();
        }


        protected override MslPayload CloneSelf()
        {
            return new PanoViewMslPayload(this);
        }

        public override RvSpatialIndexingPointGroupFormat.RvBlockType.BlockType GetBlockType()
        {
            return BlockType.VIEW;
        }
    }
}
