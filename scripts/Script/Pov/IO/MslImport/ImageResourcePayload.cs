/*
 * Holds a raw image resource. The block type is fixed to RAW_IMAGE, and the bytes are handed out
 * from the base's Res. Deserializing first reads a location key and then lets the base read the
 * resource data.
 */
using System;
using ViSuSerializing;
using RvBlockType = RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
	public class ImageResourcePayload : ResourcePayload
	{
		//------------- Private components.
		LocResourceKey m_keyLoc;

		public override byte[] GetResource(){return Res;}
		public LocResourceKey GetKeyLoc() {return m_keyLoc;}
		public override RvBlockType.BlockType GetBlockType(){return RvBlockType.BlockType.RAW_IMAGE;}
		
		public ImageResourcePayload():
			base(null, 0, 0)
		{}

		protected override bool SerializePayload(BinaryReaderFromJava dis)
		{
			// The key is read before the base data, and this order must match the stream layout.
			ReadType(dis);
			return base.SerializePayload(dis);
		}

		protected bool ReadType(BinaryReaderFromJava dis)
		{
			m_keyLoc = LocResourceKey.Read(dis);
			return ! m_keyLoc.Equals(null);
		}
	}

}
